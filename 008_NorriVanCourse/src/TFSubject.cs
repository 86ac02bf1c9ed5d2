/*
 * A subject cell that owns the ordered list of TFSource children built from the <src> children of
 * its XML element. It keeps the owning XmlDocument and the element so that edits to the list can
 * be written back. The url prefix and verification are passed down to every child, and the list
 * can be rebuilt from another document or reordered by swapping neighbours. SaveSubjectToXML
 * rewrites the <src> children from the list and saves the document under streamingAssetsPath using
 * xDocUrl.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using Security;

namespace NorriVan.Course {
    public class TFSubject: TFSrcCell {
        //dta文件
        internal string xDocUrl;
        //已经加载的dta文件， 持有引用，将来保存时用到
        public XmlDocument xDoc;
        /// <summary>
        /// The &lt;subject&gt; element that ChangeName and SaveSubjectToXML edit; LoadContent
        /// retargets it.
        /// </summary>
        private XmlElement xe;
        internal XmlElement XE {
            get { return this.xe; }
        }
        //跟dta中的<subject><source...
        public List<TFSource> SourcesList {
            get { return this.sourcesList; }
        }
        private List<TFSource> sourcesList = new List<TFSource>();
        //【主体】不折叠，有子主体的，七色
        //单节内容列表的UIRectTransform
        public RectTransform myRectTran;
        //内容列表折叠了吗——折叠了，正好这时信息都有了
        private bool isFolding = false;
        public bool IsFolding {
            get { return this.isFolding; }
            internal set { this.isFolding = value; }
        }

        //初始化到子节点1的距离
        public void InitializeResourcesList() {
        }

        //点击夹子，实际的【进入主体】
        public void EnterSubject() {
        }

        /// <summary>
        /// Built from an info string, a subject has no XML element or document, so xe stays null
        /// until LoadContent runs.
        /// </summary>
        public TFSubject(string infoCode):base(infoCode) { }
            

        //用_XmlNode创建，_XmlNode:总目录节点或者课程平台下载的节能自主试验平台的XML   subject节点
        public TFSubject(XmlNode _xmlNode):base(_xmlNode){
            //记录数据类文件 _XmlNode对应的xml文档：总目录文件、电路课程平台下载的节能自主试验平台的XML
            this.xDoc = _xmlNode.OwnerDocument;
            // The as cast gives null for a non-element node, but the base constructor has already
            // cast the same node and would have thrown first.
            this.xe = _xmlNode as XmlElement;
            XmlNodeList Xl = _xmlNode.SelectNodes("src");
            for(int i = 0,imax = Xl.Count; i < imax; i++){
                //节能的2个质子、磁铁平台中，MakeSrcCell执行时实例化每一个资源时，有的资源对应模板："Entities/Prefabs/TemplatesFacade/SrcMapTemplate_单阶段"
                //电路课程只有主体，没有资源，止步于此
                TFSrcCell newSrcCell = CourseSrcUtility.instance.MakeSrcCell(Xl[i],"");
                // Cells that are not TFSource (a course, subject or course line) are dropped.
                if (newSrcCell is TFSource) {
                    this.sourcesList.Add(newSrcCell as TFSource);
                }
            }
        }

        /// <summary>
        /// The subject's own url and the url of each child source get the prefix. Each call joins
        /// the prefix again, so calling it twice adds it twice. Path.Combine returns the url
        /// unchanged when the url is already rooted.
        /// </summary>
        public override void SetUrlPrefix(string _prefix) {
            base.SetUrlPrefix(_prefix);
            if (!string.IsNullOrEmpty(this.url)) {
                this.url = Path.Combine(this.urlPrefix, this.url);
            }
            for (int i = 0, imax = this.sourcesList.Count; i < imax; i++) {
                this.sourcesList[i].SetUrlPrefix(_prefix);
            }
        }

        /// <summary>
        /// The fields are re-read only when the name is empty or updateInfo is set. The
        /// non-short-circuit "|" makes no difference here. The item list is replaced by the
        /// document's items.
        /// </summary>
        public void LoadContent(XmlDocument _xDoc, bool updateInfo = false){
            //重新获取资源列表
            if (this.name == "" | updateInfo) {
                //重新获取主体信息
                XmlNode xe = _xDoc.SelectSingleNode("subject");
                XmlElement _XE = (XmlElement)xe;
                this.id = _XE.GetAttribute("id");
                this.name = _XE.GetAttribute("name");
                // Only fills enName when it is empty, so re-reading a new name keeps the old
                // initials.
                if (string.IsNullOrEmpty(this.enName)) {
                    this.enName = MsPinYinHelper.FirstPinYin(this.name).ToUpper();
                }
                // Throws NullReferenceException if the subject element has no intro child.
                this.intro = _XE.SelectSingleNode("intro").InnerText;
            }            
            // The list is rebuilt on every call, even when the header fields are not re-read.
            XmlNode n = _xDoc.SelectSingleNode("subject");
            XmlNodeList Xl = n.SelectNodes("src");
            // Clearing first means the list ends up as exactly the document's TFSource items, with
            // none carried over from before.
            this.sourcesList.Clear();
            for(int i = 0,imax = Xl.Count; i < imax; i++){
                TFSrcCell newSrcCell = CourseSrcUtility.instance.MakeSrcCell(Xl[i],"");
                if (newSrcCell is TFSource) {
                    this.sourcesList.Add(newSrcCell as TFSource);
                }
            }
            // From here on, ChangeName and SaveSubjectToXML work on the element of the document
            // just passed in.
            this.xe = n as XmlElement;
        }

        //创建主体后更改名称
        internal void ChangeName(string _name) {
            // Changes the in-memory name and the XML attribute together, so a later save keeps the
            // new name.
            this.name = _name;
            this.xe.SetAttribute("name", _name);
            if (this.enName == "" || string.IsNullOrEmpty(this.enName)) {
                this.enName = MsPinYinHelper.FirstPinYin(this.name).ToUpper();
            }       
        }
        //设置审核状态，会传递给每一个资源
        internal override void SetVerified(bool _verified) {
            // The base call ORs in the new value, and each source then receives the resulting
            // flag. Once the subject is verified, every source is set true even when false is
            // passed.
            base.SetVerified(_verified);
            for (int i = 0, imax = this.SourcesList.Count; i < imax; i++) {
                this.SourcesList[i].SetVerified(this.Verified);
            }
        }

        //交换元素顺序
        internal void MoveUpSrc(int _srcNum){
            Debug.Log("第" + _srcNum.ToString() + "个元素跟前一个交换位置");
            if (_srcNum > 0) {
                // Reversing a range of two swaps the neighbours: index 2 swaps items 1 and 2.
                // Index 0, or -1 for a source that was not found, does nothing.
                this.sourcesList.Reverse(_srcNum - 1, 2);
            }           
        }
        //交换元素顺序
        internal void MoveDownSrc(int _srcNum) {
            Debug.Log("第" + _srcNum.ToString() + "个元素跟后一个交换位置");
            // For a source that was not found, -1 passes this check whenever the list has at least
            // one item, and Reverse(-1, 2) then throws ArgumentOutOfRangeException. On an empty
            // list the check fails and nothing happens.
            if (_srcNum < this.sourcesList.Count - 1) {
                this.sourcesList.Reverse(_srcNum, 2);
            }
        }
        //交换元素顺序
        internal void MoveUpSrc(TFSource _src) {
            MoveUpSrc(this.GetNumInList(_src));
        }
        //交换元素顺序
        internal void MoveDownSrc(TFSource _src) {
            MoveDownSrc(this.GetNumInList(_src));
        }
        //获取引用的元素的索引位置
        internal int GetNumInList(TFSource _src) {
            // Matches by reference, so an equal but separate TFSource object is not found and
            // gives -1.
            for (int i = 0, imax = this.sourcesList.Count; i < imax; i++) {
                if (_src == this.sourcesList[i]) {
                    return i;
                }
            }
            return -1;
        }
        //退出课程并保存至XML内存中
        internal void SaveSubjectToXML() {
            // Only subjects with an empty url are saved; a subject loaded from its own url is left
            // unchanged.
            if (this.url.Equals("")) {
                XmlNodeList Xl = this.xe.SelectNodes("src");
                //清空xe所有子集节点
                for(int i = 0,imax = Xl.Count; i < imax; i++) {
                    this.xe.RemoveChild(Xl[i]);
                }                
                //新物体集添加到主体节点下
                for(int i = 0,imax = this.sourcesList.Count; i < imax; i++){
                    XmlElement _Element = this.xe.OwnerDocument.CreateElement("src");
                    _Element.SetAttribute("id", this.sourcesList[i].ID);
                    _Element.SetAttribute("name", this.sourcesList[i].Name);
                    // Writes the resolved Url, after prefix and [ISVR] replacement, not the OriUrl
                    // read from XML.
                    _Element.SetAttribute("url", this.sourcesList[i].Url);
                    _Element.SetAttribute("para", this.sourcesList[i].Para);
                    this.xe.AppendChild(_Element);
                }   
                //保存至物理地址

                StreamWriter sw = new StreamWriter(Path.Combine(Application.streamingAssetsPath, this.xDocUrl), false, new UTF8Encoding(false));
                this.xDoc.Save(sw);
                sw.Close();
                Debug.Log("保存完毕，xe.InnerXml  : " + this.xe.InnerXml);               
            }
        }


    }
}
