/*
 * Represents a course line as a TFSrcCell whose XML holds an ordered set of sources. Sources are
 * read from courseNode/src, or directly from src children when none exist there. They are built by
 * CourseSrcUtility.instance.MakeSrcCell and kept only if they are TFSource. A line can be filled
 * at construction or later through LoadContent with a separate document, and SetUrlPrefix and
 * Dispose cascade to every held source.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.IO;


namespace NorriVan.Course{
	public class TFCourseLine:TFSrcCell {

		public List<TFSource> SourcesList { get; private set; } = new List<TFSource> (); 

		public RectTransform myRectTran;

		public bool haveLoaded;

		public TFCourseLine (string infoCode):base(infoCode){
		}

		public TFCourseLine (XmlNode _xmlNode) : base(_xmlNode){
			// In the constructor, haveLoaded means only that the node has child nodes, so it is
			// true even when no src element is found and only the log line runs.
			if((_xmlNode as XmlElement).ChildNodes.Count>0){
				XmlNodeList xmlNodes = myXmlNode.SelectNodes("courseNode/src");
				if (xmlNodes == null || xmlNodes.Count == 0) {
					xmlNodes = myXmlNode.SelectNodes("src");
				}
				if(xmlNodes !=null&& xmlNodes.Count>0){
					for(int j = 0,len = xmlNodes.Count;j<len;j++){
						TFSrcCell source = CourseSrcUtility.instance.MakeSrcCell(xmlNodes[j],"");
						if(source is TFSource){
							SourcesList.Add(source as TFSource);
						}
					}
				}else{
					Debug.LogFormat("课程线里面空空如也");
				}
				haveLoaded = true;
			}else{
				haveLoaded = false;
			}
		}

		public override void SetUrlPrefix(string _prefix)
		{
			base.SetUrlPrefix(_prefix);
			if (!string.IsNullOrEmpty(url)) {
				// Path.Combine joins with the platform separator, so prefix "lib" and url "a.xml"
				// give "lib/a.xml" on Unix, and a rooted url is returned unchanged. Sources
				// receive the raw _prefix and combine it themselves.
				url = Path.Combine (urlPrefix, url);
			}
			for(int i = 0,len = SourcesList.Count;i<len;i++){
				SourcesList [i].SetUrlPrefix (_prefix);
			}
		}

		public void LoadContent (XmlDocument _xDoc,bool updateInfo = false) {
			//解析课程配置xml
			if(name=="" | updateInfo){
				myXmlNode = _xDoc.SelectSingleNode ("courseLine");
				XmlElement courseLine = (XmlElement)myXmlNode;
				id = courseLine.GetAttribute ("id");
				name = courseLine.GetAttribute ("name");
				intro = courseLine.SelectSingleNode ("intro").InnerText;
			} else{
				myXmlNode = _xDoc.SelectSingleNode ("courseLine");
			}
			Debug.Log ("xn.InnerXml :  "+ myXmlNode.InnerXml);
			XmlNodeList xmlNodes = myXmlNode.SelectNodes ("courseNode/src");
			if (xmlNodes == null || xmlNodes.Count == 0) {
				xmlNodes = myXmlNode.SelectNodes ("src");
			}
			SourcesList.Clear ();
			if (xmlNodes != null && xmlNodes.Count > 0) {
				// The document's sources replace the list, so calling this again adds no copies.
				for (int i = 0, len = xmlNodes.Count; i < len; i++) {
					Debug.Log (xmlNodes[i].ToString ());
					TFSrcCell source =CourseSrcUtility.instance.MakeSrcCell(xmlNodes[i],"");
					if(source is TFSource){
						SourcesList.Add(source as TFSource);
						
					}
				}
				haveLoaded = true;

			} else {
				// Unlike the constructor, this path reports not loaded whenever the document
				// yields no src elements.
				haveLoaded = false;
			}
		}

		bool isFolding;
		public bool IsFolding{
			get{ return isFolding; }
			internal set{ isFolding = value; }
		}

		internal  void SetVerified(bool v)
		{
			Verified |= v;
		}

		public override void Dispose()
		{
			base.Dispose();
			for(int i = 0,len = SourcesList.Count;i<len;i++){
				SourcesList[i].Dispose();
			}
			SourcesList.Clear();
		}
	}

}
