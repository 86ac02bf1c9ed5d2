/*
 * Places the Cube under ShowResult from the value on DatumFloat_0, divided by 100: along local Y
 * when the CommonIntDatum on TrigerStep_1_3_Trigger holds 0, otherwise along local X.
 */
using UnityEngine;
using NorriVan.CommonStep;
public class CalResultFromDatum
{


	private Transform targetTran;
	private Transform datumTran;






	public void SetCubePose()
	{
		targetTran = GameObject.Find("ShowResult").transform.Find("Cube");
		Transform commonStepOpTran = GameObject.Find("TrigerStep_1_3_Trigger").transform;
		datumTran = GameObject.Find("DatumFloat_0").transform;
		if (datumTran != null && targetTran != null)
		{
			CommonIntDatum commonInt = commonStepOpTran.GetComponent<CommonIntDatum>();
			CommonFloatDatum datumFloat = datumTran.GetComponent<CommonFloatDatum>();
			if (commonInt.value == 0)
			{
				// Example: a datum value of 250 puts the Cube at local (0, 2.5, 0), and the other
				// axes are set to zero rather than kept.
				targetTran.localPosition = new Vector3(0f, datumFloat.value/100f, 0f);
				Debug.Log("已根据DatumFloat_0的值动态设置Cube的Y轴本地坐标");
			}
			else
				targetTran.localPosition = new Vector3(datumFloat.value / 100f, 0f, 0f);
		}
		else
		{
			Debug.Log("datumTran == null || targetTran == null");
		}
	}
}
