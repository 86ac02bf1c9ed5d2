/*
 * Parses a course XML string into an in-memory course made of basic info, a content tree of
 * chapters and subjects, course lines and knowledge maps, plus a flat list of every source for
 * searching. LoadCourseXML fixes the order: LoadInfo runs first because it may set urlPrefix,
 * which the later loaders read before prefixing subjects, lines and maps. While content is read,
 * each subject's sources go into srcsList and into cacheSrcDic, keyed by a hash of the source URL.
 * The two search coroutines share srchRsltSrcList and curKeyString: one fills results from all
 * sources, the other narrows them, and ClearResultList resets both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


namespace NorriVan.Course{
	[Serializable]
	public class TFCourse:TFSrcCell {
		XmlDocument xDoc;

		/// <summary>
		/// Holds a mix of TFChapter and TFSubject objects in document order, which is why it is
		/// untyped and LoadCourseContent tests each item's type.
		/// </summary>
		ArrayList subjectsList = new ArrayList();


		List<TFCourseLine> courseLinesList = new List<TFCourseLine> ();
		List<TFKnowledgeMap> kMapsList = new List<TFKnowledgeMap> ();

		/// <summary>
		/// 检索用
		/// </summary>
		Dictionary<string , TFSource> cacheSrcDic = new Dictionary<string, TFSource> ();

		public Sprite myThumbupSprite;
		public RectTransform myRectTranInLib;


		public ArrayList SubjectsList {
			get {
				return subjectsList;
			}
			set {
				subjectsList = value;
			}
		}

		public List<TFCourseLine> CourseLinesList {
			get {
				return courseLinesList;
			}
		}

		public List<TFKnowledgeMap> KMapsList {
			get {
				return kMapsList;
			}
		}

		/// <summary>
		/// True once myRectTranInLib is assigned; Unity's overloaded null check also makes it false
		/// after that object is destroyed.
		/// </summary>
		public bool UIHaveLoaded {
			get {
				return myRectTranInLib!=null;
			}
		}


		public Dictionary<string, TFSource> CacheSrcDic {
			get {
				return cacheSrcDic;
			}
		}

		internal override void SetVerified(bool _verified)
		{
			base.SetVerified(_verified);
		}

		public TFCourse () : base() {
			
		}
		public TFCourse (string infoCode):base(infoCode){
		}
		public TFCourse (XmlNode _xNode) : base(_xNode) {
		}
		/// <summary>
		/// 从服务器解析课程XML
		/// </summary>
		/// <param name="courseText">课程XML数据</param>
		public void LoadCourseXML(string courseText){
			// Each call replaces xDoc, but the lists are not cleared here, so loading a second
			// text into the same course appends to them.
			xDoc = new XmlDocument ();
			xDoc.LoadXml (courseText);
			LoadInfo ();
			LoadCourseContent ();//加载课程目录
			LoadCourseLine ();//加载课程线
			LoadKMaps ();
			// Runs after all loaders so verification sees the finished lists; Loaded and Loading
			// change only if every step above returns without throwing.
			CourseSrcUtility.VerifiedCourse (this);
			Loaded = true;
			Loading = false;
		}
		/// <summary>
		/// 加载课程基本信息
		/// </summary>
		void LoadInfo () {
			if (xDoc == null){
				return;
			}
			XmlNode courseNode = xDoc.SelectSingleNode ("course");
			if (courseNode == null) {
				return;
			}
			XmlElement courseXe = (XmlElement)courseNode;
			// Each field is filled only while it is still empty, so a value present before loading
			// is kept over the document's.
			if (id == "" && courseXe.HasAttribute ("id"))
				id = courseXe.GetAttribute ("id");
			if (name == "" && courseXe.HasAttribute ("name"))
				name = courseXe.GetAttribute ("name");
			XmlNode cellNode = courseXe.SelectSingleNode ("intro");
			if (intro == "" && cellNode != null)
				intro = cellNode.InnerText;
			//课程预览图存储路径
			cellNode = courseXe.SelectSingleNode ("thumbnailUrl");
			if ( thumbnail =="" && cellNode != null)
				thumbnail = cellNode.InnerText;
			//标签
			XmlNodeList tagsNodeList = courseXe.SelectNodes ("tags/tag");
			if (tags == null)
				tags = new List<string> ();
			// Tags are read only when the list is empty, so an already filled list is never merged
			// with the document's tags.
			if (tags.Count == 0) {
				if (tagsNodeList != null && tagsNodeList.Count != 0) {
					for(int i=0,count = tagsNodeList.Count ; i<count ; i++){
						tags.Add (tagsNodeList [i].InnerText);
					} 
				}
			}
			//读取url前缀，用于解决前缀冲突问题
			if (courseXe.HasAttribute("prefix") && courseXe.GetAttribute("prefix").ToLower() == "true" ) {
				urlPrefix = CourseSrcUtility.GetUrlPrefix (url);
			}
		}
		/// <summary>
		/// 加载课程内容
		/// </summary>
		void LoadCourseContent () {
			if (xDoc == null) {
				return;
			}
			// If course/content is missing, SelectSingleNode returns null and this line throws.
			// Child nodes other than chapter and subject, including comments and text, fall
			// through the switch.
			XmlNodeList subXmlNodeList = xDoc.SelectSingleNode ("course/content").ChildNodes;
			
			for(int i = 0,len = subXmlNodeList.Count;i<len;i++){
				string node_name = subXmlNodeList [i].Name;
				switch(node_name){
				case "chapter"://章
					{
						TFChapter chapter = new TFChapter(subXmlNodeList[i]);
						subjectsList.Add (chapter);
						for(int j=0,cCount = chapter.SubjectsList.Count; j<cCount;j++){
							RecordSrcsInSubjectToSrcsList (chapter.SubjectsList[j]);
						}
					}
					break;
				case "subject"://课
					{
						TFSubject subject = new TFSubject (subXmlNodeList [i]);
						subjectsList.Add (subject);
						RecordSrcsInSubjectToSrcsList (subject);
					}
					break;
				}
			}
			// Second pass: every subject, top-level or inside a chapter, gets the course url and,
			// when a prefix exists, has it applied; chapters get only the url. Source hash keys
			// were computed in the first pass, before these SetUrlPrefix calls.
			for(int i = 0,len = subjectsList.Count;i<len;i++){
				if(subjectsList[i] is TFChapter){
					(subjectsList[i] as TFChapter).xDocUrl = this.url;
					for(int j = 0,sLen = (subjectsList[i] as TFChapter).SubjectsList.Count;j<sLen;j++){
						(subjectsList[i] as TFChapter).SubjectsList[j].xDocUrl = this.url;
						if(urlPrefix!=""){
							(subjectsList[i] as TFChapter).SubjectsList[j].SetUrlPrefix(urlPrefix);
						}
					}
				}else	if(subjectsList[i] is TFSubject){
					(subjectsList[i] as TFSubject).xDocUrl = this.url;
					if(urlPrefix!=""){
						(subjectsList[i] as TFSubject).SetUrlPrefix(urlPrefix);
					}
				}
			}
		}

		/// <summary>
		/// 记录某化中包含的资源项
		/// </summary>
		/// <param name="subject"></param>
		private void RecordSrcsInSubjectToSrcsList(TFSubject subject)
		{
			// srcsList keeps every source, duplicates included, while cacheSrcDic keeps only the
			// first source per URL hash; a later source with the same Url is listed but not
			// indexed.
			for (int k = 0, kLen = subject.SourcesList.Count; k < kLen; k++)
			{
				srcsList.Add(subject.SourcesList[k]);

				string srcKey = Hash128.Compute(subject.SourcesList[k].Url).ToString();
				if (!cacheSrcDic.ContainsKey(srcKey))
				{
					cacheSrcDic.Add(srcKey, subject.SourcesList[k]);
				}
			}
		}

		/// <summary>
		/// 课程线内容
		/// </summary>
		void LoadCourseLine () {
			if (xDoc == null) {
				return;
			}
			XmlNodeList cn = xDoc.SelectNodes ("course/courseLines/courseLine");
			if (cn != null) {
				for (int i = 0, len = cn.Count; i < len; i++) {
					TFCourseLine cell = new TFCourseLine (cn [i]);
					if(urlPrefix!=""){
						cell.SetUrlPrefix (urlPrefix);
					}
					courseLinesList.Add (cell);
				}
			}
		}

		void LoadKMaps () {
			if (xDoc == null)
				return;
			XmlNodeList cn = xDoc.SelectNodes ("course/kMaps/kMap");
			if (cn != null) {
				for (int i = 0, len = cn.Count; i < len; i++) {
					TFKnowledgeMap cell = new TFKnowledgeMap (cn [i]);
					if(urlPrefix!=""){
						cell.SetUrlPrefix (urlPrefix);
					}
					// Each map keeps a reference to the whole course document, not only its own
					// node.
					cell.SetReferentXDoc (xDoc);
					kMapsList.Add (cell);
				}
			}
		}


		#region 课程藤条转轮检索

		/// <summary>
		/// 存资源包含的资源
		/// </summary>
		List<TFSource> srcsList = new List<TFSource>();

		/// <summary>
		/// 达到搜索条件的资源
		/// </summary>
		List<TFSource> srchRsltSrcList = new List<TFSource>();
		public List<TFSource> SrcsList
		{
			get
			{
				return srcsList;
			}

		}


		

		/// <summary>
		/// 当前检索关键字
		/// </summary>
		public string curKeyString="";

		/// <summary>
		/// 检索是否完成
		/// </summary>
		bool curSearchTaskFinished=true;
		public bool CurSearchTaskFinished
		{
			get
			{
				return curSearchTaskFinished;
			}

		}

		/// <summary>
		/// 提供一种检索
		/// </summary>
		/// <param name="_text"></param>
		/// <param name="ShowResult">显示结果的方法</param>
		/// <returns></returns>
		public IEnumerator SearcFromCourseSrcsListByText(string _text , Action<TFSource> ShowResult)
		{
			// The whole scan runs before the single yield, so results arrive on the first step and
			// the finished flag turns true only when the coroutine is stepped again. Matches are
			// appended to any earlier results, so call ClearResultList first for a fresh search.
			curSearchTaskFinished = false;
			curKeyString = _text;
			string cvUp = _text.ToUpper();
			for (int i = 0, len = srcsList.Count; i < len;i++)
			{
				TFSource src = srcsList[i];
				// Name is matched against the key as typed and EnName against the upper-cased key.
				// For "ab", a Name containing "ab" or an EnName containing "AB" matches, but an
				// EnName of "abc" does not.
				if (src.Name.Contains(_text))
				{
					srchRsltSrcList.Add(src);
					ShowResult(src);
				}
				else if (src.EnName.Contains(cvUp))
				{
					srchRsltSrcList.Add(src);
					ShowResult(src);
				}
			}
			yield return 0;
			curSearchTaskFinished = true;
		}

		public IEnumerator SearcFromResultListByText(string _text ,Action<TFSource> DeleteResult)
		{
			curSearchTaskFinished = false;
			curKeyString = _text;
			string cvUp = _text.ToUpper();
			// Walking backwards keeps the remaining indexes valid while items are removed. Each
			// result that no longer matches the new key is dropped and reported to DeleteResult.
			for (int i = srchRsltSrcList.Count-1; i >= 0; i--)
			{
				bool hasAdded = false;
				TFSource src = srchRsltSrcList[i];
				if (src.Name.Contains(_text))
				{
					hasAdded = true;
				}
				else if (src.EnName.Contains(cvUp))
				{
					hasAdded = true;
				}
				if (!hasAdded)
				{
					srchRsltSrcList.Remove(src);
					DeleteResult(src);
				}
			}
			yield return 0;
			curSearchTaskFinished = true;
		}


		public void ClearResultList()
		{
			curKeyString = "";
			srchRsltSrcList.Clear();
		}

		#endregion

		/// <summary>
		/// 销毁课程。
		/// </summary>
		public override void Dispose()
		{
			// Only the three lists are emptied here; this method does not dispose the objects they
			// held.
			base.Dispose();
			subjectsList.Clear();
			courseLinesList.Clear();
			kMapsList.Clear();
		}
	}
}
