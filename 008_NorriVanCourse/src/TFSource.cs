/*
 * Base for every playable course source. It tracks steps, deriving IsStart and IsEnd from StepNum
 * and StepCount, lets NextStep and PreStep run whatever callbacks the viewer assigned, and adds
 * URL prefixing.
 */
using UnityEngine;
using System.Xml;
using System.IO;


namespace NorriVan.Course{
	/// <summary>
	/// 抽象类。课程库课程中资源部分数据结构。
	/// 抽象类。课程线中课程数据结构。
	/// </summary>
	public abstract class TFSource : TFSrcCell {

		public int StepNum { get; set; }
		public int StepCount { get; set; }

		public bool IsStart {
			get {
				if (StepNum<=0) {
					return true;
				} else {
					return false;
				}
			}
		}

		public bool IsEnd {
			get {
				// With StepCount 3 the steps are 0 to 2 and IsEnd is true at 2; with StepCount 0
				// or 1 it is already true at step 0.
				if (StepNum>=StepCount-1) {
					return  true;
				} else {
					return false;
				}
			}
		}

		public System.Action nextStepAction;
		public System.Action preStepAction;

		public void NextStep(){
			if (nextStepAction!=null) {
				nextStepAction();
			}
		
		}

		public void PreStep(){
			if (preStepAction!=null) {
				preStepAction();
			}
			

		}

		public bool CanShowAheadOfView { get; protected set; }
		public Vector3 OriLocalScaleAheadOfView { get; set; }

		public TFSource ():base(){
			
		}
		public TFSource (string srcCode):base(srcCode){

		}
		public TFSource (XmlNode _xmlNode):base(_xmlNode){
		}

		public override void SetUrlPrefix(string _prefix)
		{
			base.SetUrlPrefix(_prefix);
			if (!url.Contains (":")) {
				url = Path.Combine (urlPrefix, url);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}


}
