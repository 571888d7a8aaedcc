/// <summary>
/// Packet ids of the TCP relay. CONTROL_PACKET and ALIVE are the ids TcpToRelayServer builds its
/// control and keep-alive packets with; POSITION carries a bare Vector3, and each later id carries
/// the RelayPackets class of the same name.
/// </summary>
public enum RelayPacketIds : ushort
{
    CONTROL_PACKET = 0,
    ALIVE = 1,
    POSITION,
    CharacterTransform,
    SpawnUserCharacter,
    SpawnClientCharacter,
    ChangeCharacterState,
    MoveCharacterTowardByUser,
    CharacterHp,
    SkillPush,
    Score,
}
