using UnityEngine;

//--[[ 파티클 객체
//--]]
public class MiniSpriteParticle : MonoBehaviour
{
	//-- 파티클 속력 벡터
	public Vector3 Velocity;

	//-- 파티클 생존시간
	public float LifeTime;

	//-- 발생지점에서 이 거리가 넘는 경우 수명을 줄인다
	public float ParticleLifeDistance;

	//-- 페이드 인/출력 시간
	public float FadeInAlphaTime;
	public float FadeOutAlphaTime;

	//-- 파티클 중력
	public float Gravity;

	//-- 남은 생존시간
	float RemainedLifeTime;

	//--[[ 게임 시작시 호출됨
	//--]]
	void Awake()
	{
		//-- 오브젝트의 게임로직을 멈춘다
		enabled = false;
	}

	//--[[ 파티클 셋팅
	//--]]
	public void SetParticle(Vector3 startPosition, Vector3 velocity, float lifeTime, float particleLifeDistance, float fadeInTime, float fadeoutTime, float gravity, float particleSpriteSize)
	{
		// Called for every reuse from the pool, so every field is reset here.
		transform.position = startPosition;

		Velocity = velocity;
		LifeTime = lifeTime;
		RemainedLifeTime = lifeTime;
		ParticleLifeDistance = particleLifeDistance;
		FadeInAlphaTime = fadeInTime;
		FadeOutAlphaTime = fadeoutTime;
		Gravity = gravity;

		transform.localScale = new Vector3(particleSpriteSize, particleSpriteSize, particleSpriteSize);

		// Applies the starting alpha right away so a reused particle does not show its previous
		// faded color.
		SampleParticle();
	}

	//--[[ 오브젝트 현재 상태 반영
	//--]]
	void SampleParticle()
	{
		//-- 렌더러가 없는 경우
		if (null == GetComponent<Renderer>())
		{
			return;
		}

		//-- 갱신된 남은 시간을 반영하여 대상 컴포넌트 변경
		SpriteRenderer spriteRenderer = (SpriteRenderer)GetComponent<Renderer>();
		if (null == spriteRenderer)
		{
			return;
		}

		float alpha = 1.0f;

		//-- FadeOut중인 경우
		if (RemainedLifeTime < FadeOutAlphaTime)
		{
			// Fade-out takes priority over fade-in; with FadeOutAlphaTime 0.5 and 0.25 left, alpha
			// is 0.5.
			alpha = RemainedLifeTime / FadeOutAlphaTime;
		}
		//-- FadeIn 중인 경우
		else
		{
			float liveTime = LifeTime - RemainedLifeTime;
			if (liveTime < FadeInAlphaTime)
			{
				alpha = liveTime / FadeInAlphaTime;
			}
		}

		Color color = spriteRenderer.color;
		// The color is only written back when alpha actually changes.
		if (color.a != alpha)
		{
			color.a = alpha;
			spriteRenderer.color = color;
		}
	}

	//--[[ 파티클의 상태를 갱신한다
	//--]]
	public void UpdateParticle(Vector3 emitterPosition, out bool particleIsDead)
	{
		//-- 중력을 반영 (중력 방향으로 기울도록 한다)
		Velocity.y -= Gravity * Time.deltaTime;

		//-- 속력 반영
		transform.position += Velocity * Time.deltaTime;

		//-- 파티클 생존시간 처리
		//-- 발생지점과 현재 파티클 위치 사이의 거리를 구한다
		if (0 != ParticleLifeDistance)
		{
			// The distance is normalised by ParticleLifeDistance and clamped to 1; a zero value
			// turns this check off.
			float distance = (emitterPosition - transform.position).magnitude / ParticleLifeDistance;

			//-- 현재 거리는 발생지점에서 사라질 수 있는 거리보다 멀어질 수 없다
			if (1.0f < distance)
			{
				distance = 1.0f;
			}

			//-- 설정된 값에 따라 타이머를 감소시킨다 (생존시간)
			float shortenTimer = LifeTime * (1 - distance);
			// Remaining life is capped by distance: at half the distance, life cannot exceed half
			// of LifeTime, and the cap only ever shortens it.
			RemainedLifeTime = Mathf.Min(shortenTimer, RemainedLifeTime);
		}

		//-- 파티클 수명 감소시킨다
		RemainedLifeTime -= Time.deltaTime;

		//-- 남은 생존시간이 다 된 경우
		if (RemainedLifeTime <= 0.0f)
		{
			particleIsDead = true;
			return;
		}

		particleIsDead = false;

		// Dead particles are not re-sampled; the emitter hides them.
		SampleParticle();
	}
}
