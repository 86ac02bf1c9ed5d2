/*
 * Declares one thin TFSource subclass per kind of course source, so the type itself identifies the
 * kind. Each offers a string-code constructor and an XmlNode constructor that forward to the base.
 * Some kinds mark themselves as able to show ahead of the view, and several assign a fixed default
 * to targetOS whenever configTargetOS is false, leaving a configured value alone. A few kinds add
 * their own processing: quizzes detect scored sources, local apps decode URL tokens, and knowledge
 * maps hold the course document.
 */
using System.Xml;


namespace NorriVan.Course{
	/// <summary>
	/// 文本课源
	/// </summary>
	public class TFText : TFSource {
		public TFText (string _srcCode):base(_srcCode){
		}
		public TFText (XmlNode _xmlNode) : base(_xmlNode){
		}
	}

	public class TFPicture : TFSource {
		public TFPicture (string _srcCode) : base(_srcCode){
		}
		public TFPicture (XmlNode _xmlNode) : base(_xmlNode){
		}
	}

	public class TFPics : TFSource {
		public TFPics (string _srcCode) : base(_srcCode){
		}
		public TFPics (XmlNode _xmlNode) : base(_xmlNode){
		}
	}


	/// <summary>
	/// 视频课源
	/// </summary>
	public class TFVideo : TFSource {
		public TFVideo (string _srcCode):base(_srcCode){
		}
		public TFVideo (XmlNode _xmlNode) : base(_xmlNode){
		}

	}
	/// <summary>
	/// 音频课源
	/// </summary>
	public class TFAudio : TFSource{
		public TFAudio (string _srcCode) : base(_srcCode){
		}
		public TFAudio (XmlNode _xmlNode) : base(_xmlNode){
		}
	}
	/// <summary>
	/// 网页课源
	/// </summary>
	public class TFWeb : TFSource{
		public TFWeb (string _srcCode):base(_srcCode){
		}
		public TFWeb (XmlNode _xmlNode) : base(_xmlNode){
		}
	}

	/// <summary>
	/// PPT课源
	/// </summary>
	public class TFPPT : TFSource{
		public TFPPT (string _srcCode):base(_srcCode){
		}
		public TFPPT (XmlNode _xmlNode) : base(_xmlNode){
		}
	}

	/// <summary>
	/// 简单动画
	/// </summary>
	public class TFSimpleAni : TFSource{
		public TFSimpleAni (string _srcCode) : base(_srcCode){
			// Set after the base constructor has run, so it overrides whatever the base left in
			// this flag.
			CanShowAheadOfView = true;
			// configTargetOS is checked after the base constructor, so only a source without a
			// configured target gets the default string.
			if(!configTargetOS)
			targetOS = "1110000";
		}
		public TFSimpleAni (XmlNode _xmlNode) : base(_xmlNode){
			CanShowAheadOfView = true;
			if(!configTargetOS)
			targetOS = "1110000";
		}
	}

	/// <summary>
	/// 互动动画
	/// </summary>
	public class TFInterAni : TFSource{
		public TFInterAni (string _srcCode) : base(_srcCode){
			CanShowAheadOfView = true;
			if(!configTargetOS)
			targetOS = "1110000";
		}
		public TFInterAni (XmlNode _xmlNode) : base(_xmlNode){
			CanShowAheadOfView = true;
			if(!configTargetOS)
			targetOS = "1110000";
		}
	}

	/// <summary>
	/// 通用OK系统任务流
	/// </summary>
	public class TFTaskFlow:TFSource{
		/// <summary>
		/// Unlike TFGeneralTaskFlow, this type keeps whatever targetOS the base constructor left.
		/// </summary>
		public TFTaskFlow (string _srcCode):base(_srcCode){
		}
		public TFTaskFlow (XmlNode _xmlNode) : base(_xmlNode){
		}
	}
	public class TFGeneralTaskFlow:TFSource{
		public TFGeneralTaskFlow (string _srcCode):base(_srcCode){
			if(!configTargetOS)
			targetOS = "1110000";
		}
		public TFGeneralTaskFlow (XmlNode _xmlNode) : base(_xmlNode){
			if(!configTargetOS)
			targetOS = "1110000";
		}
	}


	/// <summary>
	/// 测验
	/// </summary>
	public class TFQuiz : TFSource{
		public TFQuiz ():base(){
			
		}
		public TFQuiz (string _srcCode):base(_srcCode){

		}
		public TFQuiz (XmlNode _xmlNode):base(_xmlNode){
			// Only the XmlNode constructor marks a quiz as scored, and only when its OriUrl starts
			// with "[ISVR]" and its ID is non-empty.
			if (OriUrl.StartsWith ("[ISVR]") && !string.IsNullOrEmpty (ID)) {
				IsScoreSource = true;
			}
		}
	}
	/// <summary>
	/// 内嵌APP
	/// </summary>
	public class TFLocalApp : TFSource{
		public TFLocalApp (string _srcCode):base(_srcCode){
			// Decoding happens right after the base constructor has set url and before the
			// targetOS default is applied.
			ReplaceSpecialCharacter();
			if(!configTargetOS)
			targetOS = "1110000";
		}
		public TFLocalApp (XmlNode _xmlNode) : base(_xmlNode){
			ReplaceSpecialCharacter ();
			if(!configTargetOS)
			targetOS = "1110000";
		}
		private void ReplaceSpecialCharacter(){
			// Turns placeholder tokens back into query characters, so "a#equal#1#split#b#equal#2"
			// becomes "a=1&b=2".
			url = url.Replace ("#equal#", "=");
			url = url.Replace ("#split#", "&");
		}
	}

	/// <summary>
	/// 知识图谱
	/// </summary>
	public class TFKnowledgeMap : TFSource{

		/// <summary>
		/// TFCourse.LoadKMaps assigns the whole course document the map was read from, so holders
		/// of the map get the full document, not only the map's node.
		/// </summary>
		public XmlDocument ReferentXDoc { get; protected set; }
		public TFKnowledgeMap (string _srcCode):base(_srcCode){

		}

		public TFKnowledgeMap (XmlNode _xmlNode) : base(_xmlNode){
		}
		/// <summary>
		/// Exposes urlPrefix read-only to callers outside the class hierarchy.
		/// </summary>
		public string UrlPrefix{
			get{ return urlPrefix; }
		}

		internal  void SetReferentXDoc (XmlDocument _referentXDoc)
		{
			ReferentXDoc = _referentXDoc;
		}
	}

	/// <summary>
	/// 通用2D立体结构课源
	/// </summary>
	public class WelviNix : TFSource{
		public WelviNix (string _srcCode) : base(_srcCode){
			CanShowAheadOfView = true;
			if(!configTargetOS)
			targetOS = "1110000";
		}
		public WelviNix (XmlNode _xmlNode) : base(_xmlNode){
			CanShowAheadOfView = true;
			if(!configTargetOS)
			targetOS = "1110000";
		}
	}

	/// <summary>
	/// 通用3D场景课源
	/// </summary>
	public class TFCustomScene : TFSource{
		/// <summary>
		/// Gets the targetOS default but, unlike TFCustomObj, is not marked as able to show ahead
		/// of the view.
		/// </summary>
		public TFCustomScene (string _srcCode):base(_srcCode){
			if(!configTargetOS)
			targetOS = "1110000";
		}
		public TFCustomScene (XmlNode _xmlNode):base(_xmlNode){
			if(!configTargetOS)
			targetOS = "1110000";
		}
	}
	/// <summary>
	/// 通用3D物体组课源
	/// </summary>
	public class TFCustomObj : TFSource{
		public TFCustomObj (string _srcCode):base(_srcCode){
			CanShowAheadOfView = true;
			if(!configTargetOS)
			targetOS = "1110000";
		}
		public TFCustomObj (XmlNode _xmlNode):base(_xmlNode){
			CanShowAheadOfView = true;
			if(!configTargetOS)
			targetOS = "1110000";
		}
	}

	/// <summary>
	/// 全景图课源
	/// </summary>
	public class TFPano : TFSource{
		public TFPano (string _srcCode):base(_srcCode){
			if(!configTargetOS)
			targetOS = "1110000";
		}
		public TFPano (XmlNode _xmlNode) : base(_xmlNode){
			if(!configTargetOS)
			targetOS = "1110000";
		}
	}
	/// <summary>
	/// Word
	/// </summary>
	public class DOCXFileSrc : TFSource{
		public DOCXFileSrc (string _srcCode):base(_srcCode){
		}
		public DOCXFileSrc (XmlNode _xmlNode) : base(_xmlNode){
		}
	}
	/// <summary>
	/// PPT
	/// </summary>
	public class PPTXFileSrc : TFSource{
		public PPTXFileSrc (string _srcCode):base(_srcCode){
		}
		public PPTXFileSrc (XmlNode _xmlNode) : base(_xmlNode){
		}
	}
	/// <summary>
	/// Excel
	/// </summary>
	public class XLSXFileSrc : TFSource{
		public XLSXFileSrc (string _srcCode):base(_srcCode){
		}
		public XLSXFileSrc (XmlNode _xmlNode) : base(_xmlNode){
		}
	}

	/// <summary>
	/// 通用课源
	/// </summary>
	public class TFGeneralSrc : TFSource {
		/// <summary>
		/// These constructors add nothing to the base, so a general source carries only the data
		/// shared by every TFSource.
		/// </summary>
		public TFGeneralSrc (string _srcCode):base(_srcCode){

		}

		public TFGeneralSrc (XmlNode _xmlNode) : base(_xmlNode){

		}
	}



}
