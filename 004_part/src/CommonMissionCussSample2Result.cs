/*
 * Scores step TrigerStep_3_1 by how far the Path (16) object sits from its local origin in the XZ
 * plane. It passes a ratio between 0 and 1 to MinusOperateScoreOfStepByRatio on that step.
 */
using UnityEngine;
using NorriVan.CommonStep;
public class CommonMissionCussSample2Result
{
	float toleranceR = 0.002f;
	float zeroScoreR = 0.005f;
	private Transform targetTran;
	private Transform stepTran;



	//- 不需要进行参数调整，判断顶点距离目标点的距离
	//- 计算路径点在xz平面上相对原点的偏移量
	//- < 2mm 为 1
	//- >= 2mm 为 1 - (x – 2) / 3
	//- > 5mm 为0
	//- 扣分方式 操作不规范 直接减去
	public void CalResultOffset()
	{
		targetTran = GameObject.Find("Path (16)").transform;
		stepTran = GameObject.Find("TrigerStep_3_1").transform;
		if (stepTran != null && targetTran != null)
		{
			CommonStep commonStepOp = GameObject.Find("TrigerStep_3_1").GetComponent<CommonStep>();

			// Y is ignored. Example: an offset of 0.0035 gives (0.0035 - 0.002) / 0.003 = 0.5.
			// Below 0.002 the ratio is 0, and above 0.005 it is 1.
			float offsetR = Mathf.Sqrt(targetTran.localPosition.x * targetTran.localPosition.x + targetTran.localPosition.z * targetTran.localPosition.z);
			if (offsetR < toleranceR)
				commonStepOp.MinusOperateScoreOfStepByRatio(0f, "");
			else if (offsetR > zeroScoreR)
				commonStepOp.MinusOperateScoreOfStepByRatio(1f, "");
			else
				commonStepOp.MinusOperateScoreOfStepByRatio((offsetR - toleranceR) / (zeroScoreR - toleranceR), "");
		}
		else
		{
			Debug.Log("datumTran == null || targetTran == null");
		}
	}
}
