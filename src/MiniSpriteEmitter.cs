using UnityEngine;
using System.Collections.Generic;

//--[[ 파티클을 방사하는 클래스
//--]]
public class MiniSpriteEmitter : MonoBehaviour
{
	//-- 이미지 기반 파티클 최대 갯수
	public int MaxParticles;

	//-- 파티클로 사용될 스프라이트
	public Sprite ParticleSprite;

	//-- 파티클 스프라이트의 회전 타입
	public PARTICLE_ROTATION_TYPE ParticleRotationType;

	/// <summary>
	/// Chooses how SpawnParticle sets each new particle's localRotation.
	/// </summary>
	public enum PARTICLE_ROTATION_TYPE
	{
		ROTATION_NONE,				// 회전하지 않음
		ROTATION_EMITTER,			// 생성자의 회전에 영향을 받음
		ROTATION_PARTICLE_VELOCITY,	// 파티클의 속도벡터에 바라보도록 회전함
	}

	//-- 이미지 기반 파티클 초기화시 크기
	public float ParticleSpriteSize = 1.0f;

	//-- 이미지 기반 파티클 발생 주기
	public float EmitIntervalTime;

	//-- 지정한 거리만큼 이동해야 파티클을 발생시킬 수 있는 옵션
	public float EmitDistance;

	//-- 이미지 기반 파티클 최대 생존 시간
	public float ParticleLifetime;

	//-- 파티클과 발생지점 사이의 거리. 그 이상 벌어지면 파티클 생존시간을 줄인다
	public float ParticleLifeDistance;

	//-- 방사된 파티클 수 
	int SpawnedParticleCount;
	
	//-- 다음 방사 예정 시간
	float SpawnParticleAfterTime;

	//-- 원뿔의 시작 반지름
	public float ShapeConeStartRadius;

	//-- 원뿔의 꼭지점 각도
	public float ShapeConeAngle;

	//-- 방출 방향
	public enum EMIIT_DIRECTION
	{
		/// <summary>
		/// The order must match FacingVectors, which is indexed by this enum's integer value.
		/// </summary>
		EMITT_TO_X,
		EMITT_TO_Y,
		EMITT_TO_Z,
		EMITT_TO_MX,
		EMITT_TO_MY,
		EMITT_TO_MZ,
	}
	public EMIIT_DIRECTION EmitDirection;

	//-- 파티클 속력. 파티클이 벌어지는것은 이 수치에 영향을 받는다.
	public float Velocity;

	//-- 파티클 중력
	public float Gravity;

	//-- 파티클이 최대 알파값에 도달하는데 걸리는 시간
	public float FadeInAlphaTime;

	//-- 파티클이 최대 알파값에 도달하고 사라지는데 걸리는 시간
	public float FadeOutAlphaTime;

	//-- 파티클의 SortingLayer 중 가상 depth값. 메시가 생성된 이후 이 값은 파티클 생성 위치 z값에 더해진다
	public float SortingLayerVirtualDepth;

	//-- 파티클 생성 후 설정될 SortingLayer 이름
	public string SortingLayerName;

	//-- 파티클의 Layer 이름
	public string LayerName;
	
	//-- 계속 방사할 파티클 수. 0이면 한계가 없음
	public int OffOnPariceCount;

	//-- 생성된 파티클 객체
	List<MiniSpriteParticle> Particles = new List<MiniSpriteParticle>();

	//-- 방사된 파티클 수 (전체)
	int GeneratedParticleCount = 0;

	//-- 마지막 파티클 방사 방향으로의 방사원점
	Vector3 LastSpawnPosition;

	//-- 게임 스프라이트 포맷 사용 여부
	public bool ReplaceGameSpriteMaterial = true;

	//-- 방사할 방향 
	static Vector3[] FacingVectors = new Vector3[]
	{
		new Vector3(1, 0, 0),		// EMITT_TO_X
		new Vector3(0, 1, 0),		// EMITT_TO_Y
		new Vector3(0, 0, 1),		// EMITT_TO_Z
		new Vector3(-1, 0, 0),		// EMITT_TO_MX
		new Vector3(0, -1, 0),		// EMITT_TO_MY
		new Vector3(0, 0, -1),		// EMITT_TO_MZ
	};

	//--[[ 게임 시작시 호출됨
	//--]]
	void Start()
	{
		//-- 최초 방출 예약 시간 설정
		SpawnParticleAfterTime = EmitIntervalTime;

		//-- 파티클을 방사하지 않은 상태임
		SpawnedParticleCount = 0;

		//-- 파티클 모두 생성
		CreateDefaultParticles();
	}

	//--[[ 프레임 업데이트 함수
	//-- 모든 오브젝트의 업데이트가 끝난 후 호출된다
	//--]]
	void Update()
	{
		//-- 방출했을 당시의 위치와 비교하여 이동량을 측정한다
		Vector3 movedDiff = LastSpawnPosition - transform.position;

		//-- 살아있는 파티클의 상태를 갱신한다
		UpdateParticles(movedDiff);

		//-- 계속 방사할 수 있는 횟수가 제한됐고 방사할 수 없는 경우
		if (0 != OffOnPariceCount && OffOnPariceCount <= GeneratedParticleCount)
		{
			// With a nonzero limit, emission stops for good once GeneratedParticleCount reaches
			// it; only ResetParticles restarts it.
			return;
		}

		//-- 방출을 한 시간이 거리보다 오랜 경우 거리가 이동량보다 작으면 방출한다
		if (SpawnParticleAfterTime <= 0.0f || (EmitDistance < movedDiff.magnitude))
		{
			//-- 파티클을 하나 방사한다
			if (true == SpawnParticle())
			{
				//-- 다음 처리 예약시간을 설정한다
				SpawnParticleAfterTime = EmitIntervalTime;
			}
		}
		//-- 아직 방출할 시간이 안됐으면 시간을 줄인다
		else
		{
			// The timer only counts down while no spawn is attempted; if the pool is empty it
			// stays at or below zero and a spawn is retried every frame.
			SpawnParticleAfterTime -= Time.deltaTime;
		}
	}

	//--[[ 파티클을 리셋한다
	//--]]
	public void ResetParticles()
	{
		//-- 생성된 파티클 수 초기화
		GeneratedParticleCount = 0;
		// Both counters are cleared, but the pooled objects are only hidden, not freed.
		SpawnedParticleCount = 0;

		//-- 사용된 오브젝트 제거
		foreach (MiniSpriteParticle particle in Particles)
		{
			particle.gameObject.SetActive(false);
		}
	}

	//--[[ 파티클을 하나 방사한다
	//--]]
	bool SpawnParticle()
	{
		//-- 방사할 파티클이 있는 경우
		if (SpawnedParticleCount < Particles.Count)
		{
			//-- 파티클을 하나 꺼낸다
			MiniSpriteParticle particle = Particles[SpawnedParticleCount];

			//-- 파티클 생존시간을 지정해준다
			particle.LifeTime = ParticleLifetime;

			//-- 원뿔 범위 방출 파티클의 위치와 방향을 계산한다
			Vector3 particleFacing;
			Vector3 particlePosition;
			// Position and direction are emitter-local and are rotated into world space below.
			GenerateParticlePosition(out particlePosition, out particleFacing);
			Vector3 velocity = particleFacing * Velocity;

			//-- 회전을 적용하기 전 상대적인 좌표에 emitter 회전을 적용한다. 
			Vector3 startPosition = transform.rotation * particlePosition + transform.position;
			Vector3 emitterVelocity = transform.rotation * velocity;

			// The next distance-triggered spawn is measured from the emitter origin at this spawn.
			LastSpawnPosition = transform.position;
			particle.SetParticle(startPosition, emitterVelocity, ParticleLifetime, ParticleLifeDistance, FadeInAlphaTime, FadeOutAlphaTime, Gravity, ParticleSpriteSize);

			//-- 파티클 회전 정책을 설정한다
			if (PARTICLE_ROTATION_TYPE.ROTATION_EMITTER == ParticleRotationType)
			{
				particle.transform.localRotation = transform.rotation;
			}
			else if (PARTICLE_ROTATION_TYPE.ROTATION_PARTICLE_VELOCITY == ParticleRotationType)
			{
				//-- 방향 벡터를 파티클 회전값으로 변환한다
				Quaternion rotation = GetDirectionRotation(emitterVelocity);
				particle.transform.localRotation = rotation;
			}
			else
			{
				//-- 회전시키지 않고 생성하기
				particle.transform.localRotation = Quaternion.identity;
			}

			//-- 파티클을 활성화시킨다
			particle.gameObject.SetActive(true);

			//-- 생성한 파티클 계수를 증가시킨다
			SpawnedParticleCount += 1;
			// SpawnedParticleCount tracks live particles and falls as they die;
			// GeneratedParticleCount only rises and backs the emission limit.
			GeneratedParticleCount += 1;

			return true;
		}

		// False when every pooled particle is live, so the interval timer is not restarted.
		return false;
	}

	//--[[ 살아있는 파티클 '상태' 처리
	//--]]
	void UpdateParticles(Vector3 movedDiff)
	{
		// Live particles occupy indices 0 to SpawnedParticleCount-1; iterating backwards keeps
		// unvisited indices valid when one is removed.
		for (int iter = SpawnedParticleCount - 1; 0 <= iter; --iter)
		{
			bool particleIsDead;
			Particles[iter].UpdateParticle(transform.transform.position, out particleIsDead);
			if (true == particleIsDead)
			{
				//-- 사용된 오브젝트 제거
				MiniSpriteParticle removedParticle = Particles[iter];
				removedParticle.gameObject.SetActive(false);

				//-- 원본 벡터에서 제거시킨다. 그리고 뒤로 붙인다.
				Particles.RemoveAt(iter);
				// Moving a dead particle to the end keeps the live block contiguous at the front,
				// so SpawnParticle can take the next free one by index.
				Particles.Add(removedParticle);

				//-- 사용된 파티클 수 를 감소
				SpawnedParticleCount -= 1;
			}
		}
	}

	//--[[ 파티클 생성
	//--]]
	public void CreateDefaultParticles()
	{
		// Particles live under the scene transient root rather than the emitter, so they do not
		// follow its movement.
		GameObject sceneTransient = SceneTransientRoot.GetSceneTransientRoot();
		for (int iter = 0; iter < MaxParticles; ++iter)
		{
			//-- 파티클 대상 오브젝트 생성
			GameObject newObject = new GameObject("p");
			if (string.Empty != LayerName)
			{
				newObject.layer = LayerMask.NameToLayer(LayerName);
			}
			newObject.transform.parent = sceneTransient.transform;
			newObject.transform.localScale = new Vector3(ParticleSpriteSize, ParticleSpriteSize, ParticleSpriteSize);

			//-- 스크립트를 삽입한다
			MiniSpriteParticle particle = newObject.AddComponent<MiniSpriteParticle>();

			//-- SpriteRenderer 컴포넌트 추가
			SpriteRenderer spriteRenderer = newObject.AddComponent<SpriteRenderer>();

			//-- 게임 스프라이트 포맷 사용 여부
			if (true == ReplaceGameSpriteMaterial)
			{
				newObject.AddComponent<GameSpriteMaterial>();
			}

			//-- SortingLayer 컴포넌트 추가
			SortingLayer sl = newObject.AddComponent<SortingLayer>();
			sl.VirtualDepth = SortingLayerVirtualDepth;

			//-- SortingLayerName 인스펙터 값 지정
			spriteRenderer.sortingLayerName = SortingLayerName;

			//-- 연이어진 코드로 설정하거나 코드조각으로 스프라이트 대상으로 설정한다
			spriteRenderer.sprite = ParticleSprite;

			// The particle is driven by UpdateParticles, not by its own Update.
			particle.enabled = false;

			//-- 오브젝트를 사용하지 않는다고 입력한다
			newObject.SetActive(false);

			//-- 파티클 단위로 관리
			Particles.Add(particle);
		}
	}

	//--[[ 원뿔 범위의 방출 파티클의 시작 위치와 방향을 계산한다
	//--]]
	void GenerateParticlePosition(out Vector3 startPosition, out Vector3 particleDirection)
	{
		//-- 임의 벡터를 뽑는다
		Vector3 direction = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));

		//-- 방향에 따라 벡터의 방향을 제어한다
		switch (EmitDirection)
		{
			// Zeroing the component along the emit axis keeps the random offset perpendicular to
			// the facing vector.
			case EMIIT_DIRECTION.EMITT_TO_X: case EMIIT_DIRECTION.EMITT_TO_MX: direction.x = 0; break;
			case EMIIT_DIRECTION.EMITT_TO_Y: case EMIIT_DIRECTION.EMITT_TO_MY: direction.y = 0; break;
			case EMIIT_DIRECTION.EMITT_TO_Z: case EMIIT_DIRECTION.EMITT_TO_MZ: direction.z = 0; break;
		}

		//-- 정규화하여 방향을 뽑는다
		direction.Normalize();

		//-- 각의 라디안 값
		float radian = ShapeConeAngle * Mathf.Deg2Rad;

		//-- 지정한 반경을 포함한 원뿔에서 외부로 뽑힌 임의 벡터의 방향 벡터
		float tan = Mathf.Tan(radian);
		// Scaling the unit offset by tan(angle) makes the cone half-angle equal ShapeConeAngle; at
		// 30 degrees the offset length is about 0.577 against a facing length of 1.
		Vector3 direction2 = direction * tan;

		//-- 지정한 방향
		Vector3 facingVector = GetFacingVector();

		//-- 방출되는 직선의 방향을 계산한다
		Vector3 resultVector = direction2 + facingVector;

		//-- 파티클 생성 위치
		startPosition = direction * ShapeConeStartRadius;

		//-- 파티클 진행 방향 설정
		particleDirection = resultVector;
	}

	//--[[ 지정한 방향으로 방출할 때 파티클을 바라본 방향으로(모양으로) 만들기 위한 회전값 계산
	//--]]
	Quaternion GetDirectionRotation(Vector3 toDirection)
	{
		//-- Emitter에 영향을 받는 Facing방향 벡터 계산
		Vector3 emitterFacingVector = transform.rotation * GetFacingVector();

		//-- 지정한 방향과 회전을 적용한 바라보는 방향 벡터간의 회전 쿼터니언을 구한다
		Quaternion facingQuaternion = GetTowVectorRotation(emitterFacingVector, toDirection);

		//-- 엣미터에 영향을 받는 회전값을 적용한다
		Quaternion resultRotation = facingQuaternion * transform.rotation;

		return resultRotation;
	}

	//--[[ 두 방향벡터간의 회전 각도 구하기
	//-- return : 회전값
	//--]]
	Quaternion GetTowVectorRotation(Vector3 vector1, Vector3 vector2)
	{
		//-- 두 벡터의 크로스곱으로부터 회전 축을 유도한다
		Vector3 rotationAxis = Vector3.Cross(vector1, vector2);

		//-- 회전 축의 길이가 거의 0이면 회전행렬을 항등행렬로 한다
		if (rotationAxis.sqrMagnitude < 0.00001f)
		{
			// Near-parallel vectors give an unusable cross-product axis, so no rotation is
			// applied, even when the vectors point opposite ways.
			return Quaternion.identity;
		}

		//-- 두 벡터 사이 각도를 구한다
		float angle = Vector3.Angle(vector1, vector2);

		//-- 축을 기준으로 각 만큼 회전하는 회전행렬 계산식 적용
		Quaternion rotation = Quaternion.AngleAxis(angle, rotationAxis.normalized);
		return rotation;
	}

	//--[[ 방출되는 방향
	//--]]
	Vector3 GetFacingVector()
	{
		// Indexed by the enum's integer value, so FacingVectors and EMIIT_DIRECTION must stay in
		// the same order.
		Vector3 facing = FacingVectors[(int)EmitDirection];
		return facing;
	}

	//--[[ 게임 오브젝트가 삭제될 때 호출되는 함수
	//--]]
	void OnDestroy()
	{
		// Particles are not children of the emitter, so they must be destroyed here explicitly;
		// the null check skips ones already destroyed.
		foreach (MiniSpriteParticle spriteParticle in Particles)
		{
			if (null != spriteParticle)
			{
				Destroy(spriteParticle.gameObject);
			}
		}
	}
}
