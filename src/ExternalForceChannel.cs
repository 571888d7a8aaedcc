/// <summary>
/// 強制移動.
/// </summary>
public class ExternalForceChannel : ForceChannel
{

}
