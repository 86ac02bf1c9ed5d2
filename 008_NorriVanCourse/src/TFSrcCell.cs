/*
 * Base type for course resource cells, which are built empty, from a "url|para" info string, or
 * from an XML element. Both filled constructors do the same steps: turn backslashes into forward
 * slashes, keep that url as OriUrl, replace a leading [ISVR] with the static netUrlPrefix, and
 * then derive the initials, type, icon and score flag. The static netUrlPrefix therefore has to be
 * set before cells are built, or [ISVR] urls resolve against an empty prefix. Verification only
 * ever turns on, and every SetVerified call also records the cell in a shared static XmlDocument
 * of sources, keyed by name plus original url.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System;
using Security;


namespace NorriVan.Course {
 public abstract class TFSrcCell {
        //资源编号
        [SerializeField]
        protected string id = "";
        //资源名称
        [SerializeField]
        protected string name = "";
        /// <summary>
        /// Uppercased first-letter pinyin of name, filled from the name whenever no value is given.
        /// </summary>
        protected string enName = "";//资源名称的英文首字母缩写
        //资源标签
        [SerializeField]
        protected List<string> tags = new List<string>();
        //资源的前缀
        protected string urlPrefix = "";
        //资源的于服务器的下载路径URL
        [SerializeField]
        protected string url = "";

        //资源适于的操作系统，"1111111"代表全部操作系统
        protected string targetOS = "1111111";
        //资源的类型
        protected SrcType type;
        //设置了targetOS
        protected bool configTargetOS = false;
        //资源的附加参数
        protected string para = "";
        //资源的简介
        protected string intro = "";
        //资源的缩略图url
        protected string thumbnail;
        //资源的缩略图，由其type与thumbnail现场得到的
        protected Sprite icon;
        //资源的数据类文件的：数据访问对象
        protected BaseSourceUICell mySrcUICell;
        //资源的数据类文件的：xml对象
        protected XmlNode myXmlNode;
        //资源是否在激活列表中
        protected bool inActiveSrcList;
        //激活列表激活的相关的对应的的ui坐标
        private RectTransform uiRectTranInActiveList;
        //加载失败的资源
        public bool LoadedFail = false;
        /// <summary>
        /// Public flag that none of the code here reads or writes.
        /// </summary>
        public bool haveSubmitOpData = false;//加载该资源后是否提交过

        //AIAgent coze对应的url
        private string aiAgentUrl = "";
        //API
        private string aiAgentAPIKey = "";
        //AI agent用的模型
        private string aiAgentModel = "";

        //元资源库的文档
        public static XmlDocument verifiedSourcesListXDoc;
        // 元资源库的文档的根元素
        private static XmlNode root;

        //////////要从资源库文件中读取
        public string ID{
            get { return this.id; }
        }

        //新建资源时，自动获取唯一id号
        internal void SetID() { }

        //////////要从资源库文件中读取
        public string Name{
            get { return this.name; }
        }

        /// <summary>
        /// Replaces the name but keeps an existing enName, so initials derived from an earlier name
        /// stay as they were.
        /// </summary>
        public void SetName(string _name) {
            this.name = _name;
            if (this.enName == "" || string.IsNullOrEmpty(this.enName)) {
                this.enName = MsPinYinHelper.FirstPinYin(this.name).ToUpper();
            }
        }

        public string EnName {
            get { return this.enName; }
        }

        //////////要从资源库文件中读取
        public List<string> Tags {
            get { return this.tags;}
            set { this.tags = value; }
        }

        
        //建模交互里使用
        public string RightDesc {
            get;
            protected set;
        }

        //virtual: TFGroup覆盖该函数
        public virtual void SetUrlPrefix(string _prefix) {
            this.urlPrefix = _prefix;
        }
        //资源的位置URL
        public string Url{
            get { return this.url; }
        }

        //资源的位置URL, 原始版
        public string OriUrl {
            get;
            protected set;
        }

        //////////要从资源库文件中读取
        public SrcType Type{
            get { return this.type;}
        }

        //////////要从资源库文件中读取
        public string TargetOS{
            get { return this.targetOS; } 
        }

        //资源是否在本地已有缓存
        public bool haveCache {
            get;
            protected set;
        }

        //////////要从资源库文件中读取
        public string Para{
            get { return this.para; }
        }//只读属性

        public void SetPara(string _para) {
            this.para = _para;
        }

        //////////要从资源库文件中读取
        public string Thumbnail{
            get { return this.thumbnail; }
        }

        //获取资源的缩略图
        public Sprite Icon{
            get { return this.icon; }
        }

        //////////要从资源库文件中读取
        public string Intro{
            get { return this.intro; }
            set { this.intro = value; }
        }

        //上次读取成功的时间
        public DateTime LoadTime {
            get;
            set;
        }

        //上次读取成功的距离今天已过去的天数
        public int LoadedDuration {
            get;
            set;
        }

        //以前是否审核了
        public bool Verified {
            get;
            protected set;
        }

        /// <summary>
        /// Logical OR makes the flag sticky: passing false never clears it, and ResetVerified is
        /// the only way back. The cell is recorded in the shared list on every call, whichever
        /// value is passed.
        /// </summary>
        internal virtual void SetVerified(bool _verified) {
            this.Verified = this.Verified || _verified;
            TFSrcCell.RecordSourceToVerifiedList(this);
        }
        /// <summary>
        /// Clears only the flag; an entry already written to verifiedSourcesListXDoc stays there.
        /// </summary>
        internal virtual void ResetVerified() {
            this.Verified = false;
        }

        //把该资源的对应的数据类文件：BaseSourceUICell
        public BaseSourceUICell MySrcUICell {
            get { return this.mySrcUICell; }
            set { this.mySrcUICell = value; }
        }

        //把该资源的对应的数据类文件：xml对象.   虽然保存路径信息在attribute中，但是还会保存到xml节点上.
        internal XmlNode MyXMLNode{
            get { return this.myXmlNode; }
        }
        internal void SetXMLNode(XmlNode _myXMLNode) {
            this.myXmlNode = _myXMLNode;
        }

        //资源是否在激活列表中
        public bool InActiveSrcList {
            get { return this.inActiveSrcList; }
            set { this.inActiveSrcList = value; }
        }

        //激活列表激活的相关的对应的的ui坐标
        public RectTransform UIRectTranInActiveList {
            get { return this.uiRectTranInActiveList; }
            set { this.uiRectTranInActiveList = value; }
        }

        //资源的正文（可能ui可能3d）
        public GameObject MyMainBody{ get; set; }

        //资源是否在正在加载
        public bool Loading {
            get;
            set;
        }

        //资源是否已经加载
        public bool Loaded {
            get;
            set;
        }

        //该资源是不是系统的
        public bool IsSys {
            get;
            protected set;
        }

        //该资源是不是成绩资源
        public bool IsScoreSource {
            get;
            set;
        }

        //AIAgent
        public string AIAgentUrl {
            get { return aiAgentUrl; }
        }

        public string AIAgentAPIKey {
            get { return aiAgentAPIKey; }
        }

        public string AIAgentModel {
            get { return aiAgentModel; }
        }

        /// <summary>
        /// All three AI agent values are set together in one call; there are no separate setters.
        /// </summary>
        public void SetAIAgentInfo(string _aiAgentUrl, string _aiAgentAPIKey, string _aiAgentModel) {
            aiAgentUrl = _aiAgentUrl;
            aiAgentAPIKey = _aiAgentAPIKey;
            aiAgentModel = _aiAgentModel;
        }

        //隐藏资源
        public virtual void Hide() { }

        //new资源
        public TFSrcCell(){}

        //根据信息字符串创建
        public TFSrcCell(string infoCode){
            // An empty info string leaves every field at its default, which is the same as the
            // parameterless constructor.
            if(infoCode != ""){
                // Split always returns at least one element, so s[0] is the url part:
                // "a/b.mp4|x=1" gives url "a/b.mp4" and para "x=1".
                string[] s =infoCode.Split('|');
                if(s.Length != 0){
                    url = s[0];
                }

                // Slashes are normalized before OriUrl is captured, so OriUrl holds the
                // forward-slash url from before [ISVR] is replaced.
                this.url = this.url.Replace(@"\", @"/");
                this.OriUrl = this.url;
                this.url = TFSrcCell.ReplaceISVR(this.url);

                if(s.Length > 1){
                    this.para = s[1];
                }

                // The name comes from the resolved url: ".../lab/Motor.prefab" gives "Motor".
                name = Path.GetFileNameWithoutExtension(url);
                this.enName = MsPinYinHelper.FirstPinYin(this.name).ToUpper();

                //资源的缩略图
                this.thumbnail = Path.ChangeExtension(url, ".png");
                this.type = CourseSrcUtility.ParseType(url);
                //获取资源的缩略图
                this.icon = CourseSrcUtility.instance.GetIcon(type, Thumbnail);
                if (this.ID.ToLower().Contains("-score")) {
                    this.IsScoreSource = true;
                }
            }
        }

        //根据xml创建，供子类调用 
        public TFSrcCell(XmlNode _xNode){
            // The cast throws InvalidCastException if the node is not an element.
            this.myXmlNode = _xNode;
            XmlElement XE = (XmlElement)_xNode;

            this.id = XE.GetAttribute("id");
            this.name = XE.GetAttribute("name");
            // An enName attribute that is missing or empty falls back to the pinyin initials of
            // the name attribute.
            this.enName = XE.GetAttribute("enName");
            if (string.IsNullOrEmpty(this.enName)) {
                this.enName = MsPinYinHelper.FirstPinYin(this.name).ToUpper();
            }
            //资源的缩略图
            this.thumbnail = XE.GetAttribute("thumbnail");

            // If the url attribute is missing, url keeps its "" default, and type is then parsed
            // from the node instead of the url.
            if(XE.HasAttribute("url")){
                this.url = XE.GetAttribute("url");
            }
            this.url = this.url.Replace(@"\", @"/");

            this.OriUrl = this.url;
            this.url = TFSrcCell.ReplaceISVR(this.url);

            if(XE.HasAttribute("para")){
                this.para=XE.GetAttribute("para");
            }

            // "true" and "t", in any case, mean system; any other value means not system.
            if (XE.HasAttribute("isSys")) {
                string isSysStr = XE.GetAttribute("isSys").ToLower();
                this.IsSys =  (isSysStr == "true" || isSysStr=="t"?true:false);

                //记录元资源
                if(!IsSys && this.id=="") {
                    this.SetVerified(true);
                }
            }

            //解析targetOS属性
            if (XE.HasAttribute("targetOS")) {
                // configTargetOS records that the value came from XML rather than from the
                // "1111111" default.
                this.targetOS = XE.GetAttribute("targetOS");
                this.configTargetOS = true;
            }

            //解析简介
            XmlNode introNode = XE.SelectSingleNode("intro");
            if(introNode != null){
                this.intro = introNode.InnerText;
            }

            //解析标签
            XmlNodeList tagsNodelist = XE.SelectNodes("tags/tag");
            // Every tags/tag child is appended in document order, and duplicates are kept.
            for(int i = 0,imax = tagsNodelist.Count; i < imax; i++){
                this.tags.Add(tagsNodelist[i].InnerText);
            }

            //右边的简介,建模交互里
            var rightDescNode = XE.SelectSingleNode("right");
            if (rightDescNode != null) {
                this.RightDesc = rightDescNode.InnerText;
            }
            
            //解析资源类型
            if(string.IsNullOrEmpty(url)) {
                this.type = CourseSrcUtility.ParseType(_xNode);
            } else {
                this.type = CourseSrcUtility.ParseType(this.url);
            }

            //获取资源的缩略图
            this.icon = CourseSrcUtility.instance.GetIcon(this.type, this.Thumbnail);

            // The test is case-insensitive, so an id such as "Lab3-Score" also marks a score
            // resource.
            if(this.ID.ToLower().Contains("-score")) {
                this.IsScoreSource = true;
            }
        }

        //virtual: Srcipt、TFSubject覆盖该函数
        public virtual void Dispose(){
            // The base version only logs; subclasses override it to release what they hold.
            Debug.Log("销毁资源：" + this.name);
        }

        ///替换[ISVR]为ISVR的ip地址和二级域名
        public static string netUrlPrefix = "";
        private static string ReplaceISVR(string url) {
            ///假设提交URL时有一个"\"多加了一个"/"
            if(url.StartsWith("[ISVR]/")){
                if(netUrlPrefix.EndsWith("/")){
                    return url.Replace("[ISVR]/", netUrlPrefix);
                } else {
                    return url.Replace("[ISVR]", netUrlPrefix);
                }
            } else if(url.StartsWith("[ISVR]")){
                if(netUrlPrefix.EndsWith("/")) {
                    return url.Replace("[ISVR]", netUrlPrefix);
                } else {
                    return url.Replace("[ISVR]", netUrlPrefix + "/");
                }
            } else {
                return url;
            }
        }

        /// <summary>
        /// The shared list is created lazily as an in-memory document with a utf-8 declaration and
        /// a "root" element; this method never writes it to disk.
        /// </summary>
        public static void RecordSourceToVerifiedList(TFSrcCell src) {
            if(verifiedSourcesListXDoc == null) {
                verifiedSourcesListXDoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = verifiedSourcesListXDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                // The document has no element yet, so DocumentElement is null and InsertBefore
                // simply appends the declaration, leaving it ahead of root.
                verifiedSourcesListXDoc.InsertBefore(xmldecl, verifiedSourcesListXDoc.DocumentElement);
                root = verifiedSourcesListXDoc.CreateElement("root");
                verifiedSourcesListXDoc.AppendChild(root);
            }

            List<XmlNode> tempList = new List<XmlNode>();
            // All existing entries with the same name are collected first; an entry counts as a
            // duplicate only if both its name and its url match.
            foreach (XmlNode srcNode in verifiedSourcesListXDoc.SelectNodes("root/src")) {
                XmlAttribute nameAttr = srcNode.Attributes["name"];
                if (nameAttr != null && nameAttr.Value == src.name) {
                    tempList.Add(srcNode);
                }
            }
            if(tempList == null || tempList.Count == 0) {
                //元资源库中没有
                XmlElement item = verifiedSourcesListXDoc.CreateElement("src");
                item.SetAttribute("id", src.id);
                item.SetAttribute("name", src.name);
                item.SetAttribute("url", src.OriUrl);
                string pin = MsPinYinHelper.FirstPinYin(src.name).ToUpper();
                item.SetAttribute("pin", pin);
                // The attribute marks a verified entry by its presence alone, with an empty value.
                if (src.Verified) {
                    item.SetAttribute("v", "");
                }
                root.AppendChild(item);
            } else {
                bool have = false;
                for(int index = 0,imax = tempList.Count; index < imax; index++) {
                    // A match leaves the existing entry untouched, so a source verified after it
                    // was first recorded does not gain the v attribute.
                    if (tempList[index].Attributes["url"].Value == src.OriUrl) {
                        //元资源库中已有
                        have = true;
                        break;
                    }
                }
                // A new entry is added for the same name at a different url, so one name can map
                // to several entries.
                if (!have) {//name相同但是 url不相同
                    XmlElement item = verifiedSourcesListXDoc.CreateElement("src");
                    item.SetAttribute("id", src.id);
                    item.SetAttribute("name", src.name);
                    item.SetAttribute("url", src.OriUrl);
                    string pin = MsPinYinHelper.FirstPinYin(src.name).ToUpper();
                    item.SetAttribute("pin", pin);
                    if (src.Verified) {
                        item.SetAttribute("v", "");
                    }
                    root.AppendChild(item);

                }
                
            }

        }
    }
}
