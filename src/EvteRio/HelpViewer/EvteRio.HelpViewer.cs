using System;
using System.Collections.Generic;
using EnvDTE80;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.VCProject;
using Microsoft.VisualStudio.Shell.Interop;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;
using DTEEvents = EnvDTE80.DTE2;/*EnvDTE.DTE*/
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio;
using System.Web;

namespace EvteRio.HelpViewer
{
	public class HVJobStatusInfo
	{
		public string Title;
		/// <summary>
		/// Job done if JobDoneCount >= JobTotalCount.
		/// </summary>
		public int JobDoneCount;
		/// <summary>
		/// Job done if JobDoneCount >= JobTotalCount.
		/// </summary>
		public int JobTotalCount;
		public bool Terminated;
		/// <summary>
		/// Job done if JobDoneCount >= JobTotalCount.
		/// </summary>
		public bool JobDone
		{
			// A job with a total of zero or less counts as done at once.
			get { return JobDoneCount >= JobTotalCount; }
			// Setting false has no effect; the counts are left unchanged.
			set { if (value) JobDoneCount = JobTotalCount; }
		}
	}

	public class HVRunParams
	{
		public string HelpFileName;
		public string TopicHiddenClasses;
		public string TopicHiddenIds;
		public string OpenTopicId;
		public string OpenTopicUri;
		public bool? SelectContentsNode;
		public bool? TopicAllowJSFiles;

		public static HVRunParams DecodeFromHCA(Dictionary<string /*Keyword*/, List<string>> attributes)
		{
			List<string> v;
			// Keys are lowercased first, so the vendor parameter keyword matches regardless of
			// case; without it null is returned and the caller treats the request as not for this
			// viewer.
			if (!CommonUtils.LowerKeysInHCA(attributes).TryGetValue("10tec-params", out v))
				return null;
			var p = new HVRunParams();
			foreach (var el in v)
			{
				// Entries without '=' are skipped; only the first '=' splits, so
				// "OpenTopicUri=a=b" yields the value "a=b".
				int i = el.IndexOf('=');
				if (i < 0)
					continue;
				string key = el.Substring(0, i).ToLower();
				string value = el.Substring(i + 1);
				if (key == "helpfilename")
					p.HelpFileName = value;
				else if (key == "opentopicid")
					p.OpenTopicId = value;
				else if (key == "opentopicuri")
					p.OpenTopicUri = value;
				else if (key == "selectcontentsnode")
					p.SelectContentsNode = bool.Parse(value);
				else if (key == "topicallowjsfiles")
					p.TopicAllowJSFiles = bool.Parse(value);
				else if (key == "topichiddenclasses")
					p.TopicHiddenClasses = value;
				else if (key == "topichiddenids")
					p.TopicHiddenIds = value;
			}
			return p;
		}
		public Dictionary<string /*Keyword*/, List<string>> GetAsHCA()
		{
			var ret = new Dictionary<string /*Keyword*/, List<string>>();
			EncodeToHCA(ret);
			return ret;
		}
		public void EncodeToHCA(Dictionary<string /*Keyword*/, List<string>> attributes)
		{
			// Existing entries are cleared, so the dictionary holds only these parameters
			// afterwards.
			attributes.Clear();
			var v = new List<string>();
			if (HelpFileName != null)
				v.Add("HelpFileName=" + HelpFileName);
			if (TopicHiddenClasses != null)
				v.Add("TopicHiddenClasses=" + TopicHiddenClasses);
			if (TopicHiddenIds != null)
				v.Add("TopicHiddenIds=" + TopicHiddenIds);
			// bool.ToString writes "True" or "False", which DecodeFromHCA reads back through
			// bool.Parse.
			if (TopicAllowJSFiles.HasValue)
				v.Add("TopicAllowJSFiles=" + TopicAllowJSFiles.ToString());
			if (SelectContentsNode.HasValue)
				v.Add("SelectContentsNode=" + SelectContentsNode.ToString());
			if (OpenTopicId != null)
				v.Add("OpenTopicId=" + OpenTopicId);
			if (OpenTopicUri != null)
				v.Add("OpenTopicUri=" + OpenTopicUri);
			// The keyword is added only when at least one parameter is set, so an empty instance
			// produces an empty dictionary.
			if (v.Count > 0)
				attributes["10tec-params"] = v;
		}
	}
}
