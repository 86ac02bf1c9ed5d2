/*
 * Moves three path keys in response to changes in six float datums. Initialize looks up
 * DatumFloat_0 to DatumFloat_5, records their current values and gathers the children of
 * LineMeshBody as path keys. It then nudges keys 15 to 17 by a small random XZ offset. Each
 * UpdateDriversByMultiParams call runs Initialize once if needed. It asks ParseChangingDatumNum
 * which datum differs from the recorded values and moves keys 15, 16 and 17 along X (datums 0 to
 * 2) or Z (datums 3 to 5) by that change. It then records the values again, so preFloats is the
 * state carried between calls.
 */
using UnityEngine;
using NorriVan.CommonStep;
public class CommonMissionCussSample2
{
	//定义路径点数组，在Initialize初始化阶段，获取blender中的路径点，在修改了参数之后，要计算这几个路径点应该移动到的位置



	private float[] preFloats;
	/// <summary>
	/// Index N holds the CommonFloatDatum found on the object named DatumFloat_N.
	/// </summary>
	public CommonFloatDatum[] floatDatums;
	/// <summary>
	/// Children of LineMeshBody in hierarchy order; indices 15, 16 and 17 are the only keys this
	/// class moves.
	/// </summary>
	public Transform[] pathKeysTrans;
	/// <summary>
	/// Set at the end of Initialize so that UpdateDriversByMultiParams initializes lazily and only
	/// once.
	/// </summary>
	bool initialized = false;
	public void Initialize()
	{
		floatDatums = new CommonFloatDatum[6];
		GameObject go = GameObject.Find("DatumFloat_0");
		if (go != null)
			floatDatums[0] = go.GetComponent<CommonFloatDatum>();
		go = GameObject.Find("DatumFloat_1");
		if (go != null)
			floatDatums[1] = go.GetComponent<CommonFloatDatum>();
		go = GameObject.Find("DatumFloat_2");
		if (go != null)
			floatDatums[2] = go.GetComponent<CommonFloatDatum>();
		go = GameObject.Find("DatumFloat_3");
		if (go != null)
			floatDatums[3] = go.GetComponent<CommonFloatDatum>();
		go = GameObject.Find("DatumFloat_4");
		if (go != null)
			floatDatums[4] = go.GetComponent<CommonFloatDatum>();
		go = GameObject.Find("DatumFloat_5");
		if (go != null)
			floatDatums[5] = go.GetComponent<CommonFloatDatum>();

		// Snapshot of the datum values, so later updates move the keys by the change since the
		// previous call rather than by the absolute value.
		preFloats = new float[6];
		preFloats[0] = floatDatums[0].value;
		preFloats[1] = floatDatums[1].value;
		preFloats[2] = floatDatums[2].value;
		preFloats[3] = floatDatums[3].value;
		preFloats[4] = floatDatums[4].value;
		preFloats[5] = floatDatums[5].value;

		Transform pathBodyTran = GameObject.Find("LineMeshBody").transform;//把路径读出来
		pathKeysTrans = new Transform[pathBodyTran.childCount];
		for (int i = 0, j = pathBodyTran.childCount; i < j; i++)
		{
			pathKeysTrans[i] = pathBodyTran.GetChild(i);
		}

		// sample2中，在初始化的时候添加一个随机偏移
		xRandomOffset = Random.Range(-0.002f, 0.002f);
		zRandomOffset = Random.Range(-0.002f, 0.002f);
		// The random offset is split quarter, half and full over keys 15, 16 and 17, so the
		// displacement grows toward key 17. For example, an xRandomOffset of 0.002 gives x values
		// of 0.0005, 0.001 and 0.002. Y is kept, and X and Z are replaced rather than added.
		pathKeysTrans[15].localPosition = new Vector3(xRandomOffset / 4f, pathKeysTrans[15].localPosition.y, zRandomOffset / 4f);
		pathKeysTrans[16].localPosition = new Vector3(xRandomOffset / 2f, pathKeysTrans[16].localPosition.y, zRandomOffset / 2f);
		pathKeysTrans[17].localPosition = new Vector3(xRandomOffset, pathKeysTrans[17].localPosition.y, zRandomOffset);

		initialized = true;
	}
	private float xRandomOffset;
	private float zRandomOffset;
	public void UpdateDriversByMultiParams()
	{
		if (!initialized)
			Initialize();
		// Returns without touching the snapshot when there are no datums or no path keys to drive.
		if (floatDatums == null || floatDatums.Length == 0 || pathKeysTrans == null || pathKeysTrans.Length == 0)
			return;

		// Only the single index reported by ParseChangingDatumNum is applied; -1 matches no case,
		// so nothing moves.
		switch (ParseChangingDatumNum())
		{
			case 0:
				CommonFloatDatum data = floatDatums[0].GetComponent<CommonFloatDatum>();
				// Example: a value going from 10 to 12 gives an offset of 2, moving keys 15, 16
				// and 17 by 0.001, 0.002 and 0.004 along local X.
				float offset = data.value - preFloats[0];
				pathKeysTrans[15].localPosition += new Vector3(offset / 2000f, 0f, 0f);
				pathKeysTrans[16].localPosition += new Vector3(offset / 1000f, 0f, 0f);
				pathKeysTrans[17].localPosition += new Vector3(offset / 500f, 0f, 0f);
				break;
			case 1:
				data = floatDatums[1].GetComponent<CommonFloatDatum>();
				 offset = data.value - preFloats[1];
				// Datums 1 and 2 push the keys the opposite way along X from datum 0, with the
				// same 1/2000, 1/1000 and 1/500 scaling.
				pathKeysTrans[15].localPosition += new Vector3(-offset / 2000f, 0f, 0f);
				pathKeysTrans[16].localPosition += new Vector3(-offset / 1000f, 0f, 0f);
				pathKeysTrans[17].localPosition += new Vector3(-offset / 500f, 0f, 0f);
				break;
			case 2:
				data = floatDatums[2].GetComponent<CommonFloatDatum>();
				offset = data.value - preFloats[2];
				pathKeysTrans[15].localPosition += new Vector3(-offset / 2000f, 0f, 0f);
				pathKeysTrans[16].localPosition += new Vector3(-offset / 1000f, 0f, 0f);
				pathKeysTrans[17].localPosition += new Vector3(-offset / 500f, 0f, 0f);
				break;
			// sample2中加入一个z轴方向的偏移
			case 3:
				data = floatDatums[3].GetComponent<CommonFloatDatum>();
				offset = data.value - preFloats[3];
				// Datums 3 and 5 push along +Z and datum 4 along -Z, each with the same graded
				// scaling.
				pathKeysTrans[15].localPosition += new Vector3(0f, 0f, offset / 2000f);
				pathKeysTrans[16].localPosition += new Vector3(0f, 0f, offset / 1000f);
				pathKeysTrans[17].localPosition += new Vector3(0f, 0f, offset / 500f);
				break;
			case 4:
				data = floatDatums[4].GetComponent<CommonFloatDatum>();
				offset = data.value - preFloats[4];
				pathKeysTrans[15].localPosition += new Vector3(0f, 0f, -offset / 2000f);
				pathKeysTrans[16].localPosition += new Vector3(0f, 0f, -offset / 1000f);
				pathKeysTrans[17].localPosition += new Vector3(0f, 0f, -offset / 500f);
				break;
			case 5:
				data = floatDatums[5].GetComponent<CommonFloatDatum>();
				offset = data.value - preFloats[5];
				pathKeysTrans[15].localPosition += new Vector3(0f, 0f, offset / 2000f);
				pathKeysTrans[16].localPosition += new Vector3(0f, 0f, offset / 1000f);
				pathKeysTrans[17].localPosition += new Vector3(0f, 0f, offset / 500f);
				break;
		}

		// All six snapshots are refreshed so the next call measures changes from the values seen
		// now.
		preFloats[0] = floatDatums[0].value;
		preFloats[1] = floatDatums[1].value;
		preFloats[2] = floatDatums[2].value;
		preFloats[3] = floatDatums[3].value;
		preFloats[4] = floatDatums[4].value;
		preFloats[5] = floatDatums[5].value;
	}
	/// <summary>
	/// Returns the highest index whose value differs from its snapshot beyond the
	/// Mathf.Approximately tolerance, because later checks overwrite earlier ones, or -1 when none
	/// changed. For example, if datums 1 and 4 both changed, it returns 4.
	/// </summary>
	private int ParseChangingDatumNum()
	{
		int result = -1;
		if (!Mathf.Approximately(floatDatums[0].value, preFloats[0]))
			result = 0;
		if (!Mathf.Approximately(floatDatums[1].value, preFloats[1]))
			result = 1;
		if (!Mathf.Approximately(floatDatums[2].value, preFloats[2]))
			result = 2;
		if (!Mathf.Approximately(floatDatums[3].value, preFloats[3]))
			result = 3;
		if (!Mathf.Approximately(floatDatums[4].value, preFloats[4]))
			result = 4;
		if (!Mathf.Approximately(floatDatums[5].value, preFloats[5]))
			result = 5;
		return result;
	}
}
