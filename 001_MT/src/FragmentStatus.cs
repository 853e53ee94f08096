/*
 * Holds Inspector-tuned settings for a fragment effect: an FX prefab name and offset, hit power
 * and its randomisation, gravity, spin, scale growth and lifetime. It has no logic of its own, so
 * every value takes effect only through other code that reads these public fields.
 */
using UnityEngine;

using MT.Model;
using Melvezo;

public class FragmentStatus : MonoBehaviour
{
	[Tooltip("Scale Easing")] public Melvezo.Easing.Equation Easing;

	[Space(10), Header("FX")]
	[Tooltip("파편 발동시 실행할 FX 프리팹 이름")]
	public string FXPrefabName;
	/// <summary>
	/// The offset is kept as three separate floats rather than one Vector3, so each axis shows as
	/// its own field in the Inspector.
	/// </summary>
	public float FXPositionX;
	public float FXPositionY;
	public float FXPositionZ;

	/// <summary>
	/// [Range] only bounds the Inspector slider. A value assigned from code is not clamped, so
	/// readers of these fields can still see values outside these ranges.
	/// </summary>
	[Space(10), Header("Power")]
	[Range(0f, 0.5f)]
	[Tooltip("때리는 위치의 x, y축 최대 랜덤 값")]
	public float RandomHitRange = 0.2f;    

	[Range(1f, 20f)]
	[Tooltip("때리는 힘")]
	public float CrashPower = 5f;

	[Range(0f, 5f)]
	[Tooltip("때리는 힘의 +- 랜덤범위")]
	public float PowerRandomize = 1.5f;

    [Range(0f, 10f)]
    [Tooltip("때리는 힘의 적용 범위, 이 값이 클 수록 먼곳까지 힘이 감쇠되지 않고 실린다.")]
    public float PowerApplyRadius = 1.5f;
    
    [Range(0f, 50f)]
	[Tooltip("파편 이동력의 초당 감쇠치")]
	public float PowerResist = 1f;

	[Range(0f, 20f)]
	[Tooltip("파편이 이동하는 방향 각도의 +- 랜덤 범위 ")]
	public float DirectionRandomize = 20f;

	/// <summary>
	/// The range spans -20 to 20, so the sign can be flipped from the Inspector. The default of 9.8
	/// is Earth's gravity in metres per second squared.
	/// </summary>
	[Space(10), Header("Gravity")]
	[Range(-20f, 20f)]
	[Tooltip("중력 가속도")]
	public float GravityAcceleration = 9.8f;

	[Space(10), Header("Rotation")]
	[Range(0f, 10f)]
	[Tooltip("최소 랜덤 회전력")]
	public float MinRotatoryPower = 2f;

	[Range(0f, 10f)]
	[Tooltip("최대 랜덤 회전력")]
	public float MaxRotatoryPower = 4f;

	[Range(0f, 20f)]
	[Tooltip("초당 회전력 감소치")]
	public float RotatoryPowerReduce = 10f;

	[Space(10), Header("Scale")]	
	[Range(0f, 3f)]
	[Tooltip("최소 랜덤 크기 변화 시간")]
	public float MinScalingTime = 1f;

	[Range(0f, 3f)]
	[Tooltip("최대 랜덤 크기 변화 시간")]
	public float MaxScalingTime = 1.5f;

	[Range(0f, 5f)]
	[Tooltip("최소 랜덤 크기 변화 목표치")]
	public float MinTargetScale = 1f;

	[Range(0f, 5f)]
	[Tooltip("최대 랜덤 크기 변화 목표치")]
	public float MaxTargetScale = 2f;

	/// <summary>
	/// Per their tooltips, MinLife and MaxLife are measured from the end of DisappearStart, not
	/// from the moment of destruction.
	/// </summary>
	[Space(10), Header("Life")]
	[Range(0f, 3f)]
	[Tooltip("파괴 후 파편이 사라지기 시작하는 시간")]
	public float DisappearStart = 0.5f;

	[Range(0f, 3f)]
	[Tooltip("최소 랜덤 표시 시간 (DisappearStart 끝난 뒤부터)")]
	public float MinLife = 1f;

	[Range(0f, 5f)]
	[Tooltip("최대 랜덤 표시 시간 (DisappearStart 끝난 뒤부터)")]
	public float MaxLife = 1.5f;
}
