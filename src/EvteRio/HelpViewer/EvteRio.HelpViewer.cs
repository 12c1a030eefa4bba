using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE80;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;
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

	public static class CommonUtils
	{
		/// <summary>
		/// COM hands a context attribute's values over as an array typed object.
		/// </summary>
		public static IEnumerable<T> Cast<T>(this object values)
		{
			return System.Linq.Enumerable.Cast<T>((System.Collections.IEnumerable)values);
		}
		/// <summary>
		/// Keys that differ only in case become one key holding both value lists.
		/// </summary>
		public static Dictionary<string /*Keyword*/, List<string>> LowerKeysInHCA(Dictionary<string /*Keyword*/, List<string>> attributes)
		{
			var ret = new Dictionary<string /*Keyword*/, List<string>>();
			foreach (var el in attributes)
			{
				List<string> v;
				string key = el.Key.ToLower();
				if (!ret.TryGetValue(key, out v))
					ret[key] = v = new List<string>();
				v.AddRange(el.Value);
			}
			return ret;
		}
		static string TempFolder => Path.Combine(Path.GetTempPath(), HVConsts.AppName);
		/// <summary>
		/// Hands a request that carries the viewer parameters to the viewer through a command
		/// file; returns false, so VS shows its own help, for any other request.
		/// </summary>
		public static bool ProcessIgridHelpContextAttributes(Dictionary<string /*Keyword*/, List<string>> attributes)
		{
			var p = HVRunParams.DecodeFromHCA(attributes);
			if (p == null)
				return false;
			Directory.CreateDirectory(TempFolder);
			string fileName = Path.Combine(TempFolder, Guid.NewGuid().ToString("N") + HVConsts.FileExtHvcmd);
			var lines = new List<string>();
			foreach (var el in p.GetAsHCA())
				lines.AddRange(el.Value);
			File.WriteAllLines(fileName, lines);
			// The viewer ships beside the package.
			string viewer = Path.Combine(Path.GetDirectoryName(typeof(CommonUtils).Assembly.Location), "EvteRio.HelpViewer.exe");
			System.Diagnostics.Process.Start(viewer, "\"" + fileName + "\"");
			return true;
		}
		public static void DeleteTempFolder()
		{
			if (Directory.Exists(TempFolder))
				Directory.Delete(TempFolder, true);
		}
		public static void ShowError(Exception ex)
		{
			MessageBox.Show(ex.Message, HVConsts.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		/// <summary>
		/// F1 reaches the package only while the key runs Help.F1HELP; where the keyboard scheme
		/// has given F1 to another help command, F1 is bound to Help.F1HELP again.
		/// </summary>
		public static void PatchMSDNCommand(AsyncPackage package)
		{
			ThreadHelper.ThrowIfNotOnUIThread("PatchMSDNCommand");
			var dte = (DTE2)((IServiceProvider)package).GetService(typeof(_DTE));
			var cmd = dte.Commands.Item("Help.F1HELP");
			var bindings = (object[])cmd.Bindings;
			if (Array.IndexOf(bindings, "Global::F1") >= 0)
				return;
			var newBindings = new object[bindings.Length + 1];
			bindings.CopyTo(newBindings, 0);
			newBindings[bindings.Length] = "Global::F1";
			cmd.Bindings = newBindings;
		}
	}
}
