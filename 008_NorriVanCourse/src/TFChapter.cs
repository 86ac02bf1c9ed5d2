/*
 * Builds a chapter from an XML element by reading its id and name attributes and wrapping each
 * direct subject child in a TFSubject, kept in document order. SetVerified passes the chapter's
 * combined flag down to every subject, and CreateSubject appends a blank subject and hands it to
 * an optional callback.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System;

namespace NorriVan.Course
{
	public class TFChapter{
		internal string xDocUrl;//在加载课程xml的过程中获取
		XmlDocument xDoc;
		private XmlElement xe;
		protected int num;
		protected string id = "";
		protected string name = "";

		public RectTransform myRectTran;
		List<TFSubject> subjectsList = new List<TFSubject>();
		/// <summary>
		/// The node must be an XmlElement; any other node leaves xe null, and the attribute reads
		/// then throw.
		/// </summary>
		public TFChapter(XmlNode _xmlNode){
			xe = _xmlNode as XmlElement;
			id = xe.GetAttribute ("id");
			name = xe.GetAttribute ("name");
			XmlNodeList xml = _xmlNode.SelectNodes("subject");
			for(int i = 0,len = xml.Count;i<len;i++){
				TFSubject sub = new TFSubject(xml[i]);
				this.subjectsList.Add(sub);
			}
		}
		internal XmlElement XE{
			get{ return xe; }
		}
		public string Name{
			get{ return name; }
		}

		public bool Verified {
			get;
			private set;
		}

		/// <summary>
		/// 创建新课
		/// </summary>
		internal void CreateSubject(string _name="新建主题课",Action<TFSubject> _actionAfterCreating=null){
			// The element is created by the chapter's document but is not inserted into it here;
			// only subjectsList gains the new subject.
			XmlElement newSubjectXmlElement =this.xe.OwnerDocument.CreateElement("subject");
			newSubjectXmlElement.SetAttribute ("id", "");
			newSubjectXmlElement.SetAttribute ("name", _name);
			newSubjectXmlElement.SetAttribute ("intro", "主题简介");
			TFSubject tfSub = new TFSubject(newSubjectXmlElement);
			subjectsList.Add(tfSub);
			_actionAfterCreating?.Invoke(tfSub);
		}

		public List<TFSubject> SubjectsList{
			get{
				return subjectsList;
			}
			set{
				subjectsList = value;
			}
		}

		internal void SetVerified(bool _verified)
		{
			// With OR-assignment a true flag is never cleared by a later false, and each subject
			// receives the combined value rather than the argument.
			Verified |= _verified;
			for(int i = 0,len = subjectsList.Count;i<len;i++){
				subjectsList[i].SetVerified(Verified);
			}
		}

		internal void DeleteSubject(){
		}
		internal void ChangeSubject(){
		}

		bool isFolding;
		public bool IsFolding{
			get{ return isFolding; }
			set{ isFolding = value; }
		}
	}
}
