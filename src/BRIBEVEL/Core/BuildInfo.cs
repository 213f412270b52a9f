/*
 * Reads build metadata from a text resource when the manager wakes and exposes it through static
 * properties, which return empty strings when the resource is absent. Awake parses the resource
 * with BuildInfoData. It then reads the build number stored by the previous run from PlayerPrefs
 * and replaces it with the current one, so HasBuildNumberChanged compares this build with the last
 * one launched. BuildInfoData.Load expects a "[BuildInfo]" header followed by "Key: value" lines,
 * which is the same shape ToString prints.
 */
using System;
using System.IO;
using UnityEngine;

namespace BRIBEVEL.Core 
{
	public class BuildInfo : AutoCreateManager<BuildInfo> 
	{
		/// <summary>
		/// Stays null when the resource is missing, which is why every static getter checks Data
		/// for null.
		/// </summary>
		private BuildInfoData data;

		private const string _buildInfoDataFileName = "BuildInfo";

		public static BuildInfoData Data
		{
			get { return Instance.data; }
		}

		private void Awake()
		{
			base.Awake ();
			// Resources.Load returns null when no asset has this name, and the as cast gives null
			// for a non-TextAsset. Either way the block is skipped, LastRunBuildNumber stays null
			// and PlayerPrefs are left untouched.
			var buildInfo = Resources.Load(_buildInfoDataFileName) as TextAsset;
            if (buildInfo != null)
			{
                data = new BuildInfoData(buildInfo.text);
                Debug.Log(data);

                // The stored value has to be read before it is overwritten below; otherwise
                // LastRunBuildNumber would always equal the current build.
                LastRunBuildNumber = PlayerPrefs.GetString("LastRunBuildNumber", string.Empty);
                Debug.Log("Last run build number: " + LastRunBuildNumber);

                PlayerPrefs.SetString("LastRunBuildNumber", data.BuildNumber);
                PlayerPrefs.Save();
            }
        }
        
        public static bool HasBuildNumberChanged
        {
            // Example: a stored "41" and a current "42" give true. On a first launch the stored
            // value is empty, so any non-empty build number counts as changed.
            get { return Data != null && (Data.BuildNumber != LastRunBuildNumber); }
        }

        public static string LastRunBuildNumber { get; private set; }
        
        public static string BuildNumber
        {
            get { return Data != null ? Data.BuildNumber : string.Empty; }
        }
        
        public static string AppVersion
        {
            get 
            {
                return Data != null ? Data.AppVersion : string.Empty;
            }
        }
    }

    public class BuildInfoData
    {
        public BuildInfoData(){}

        public BuildInfoData(string content)
        {
            Load(content);
        }

        public string AppVersion { get; set; }
        public string BuildNumber { get; set; }
        public string BuildDate { get; set; }
        public bool IsRetail{ get; set; }
        public bool IsUnityDevelopment{ get; set; }
        public string CompanyName{ get; set; }
        public string ProductName { get; set; }
        public string iPhoneBundleIdentifier { get; set; }

        public override string ToString ()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("[BuildInfo]");
            sb.AppendLine("AppVersion: " + AppVersion);
            sb.AppendLine("BuildNumber: " + BuildNumber);
            sb.AppendLine("BuildDate: " + BuildDate);
            sb.AppendLine("IsRetail: " + IsRetail);
            sb.AppendLine("IsUnityDevelopment: " + IsUnityDevelopment);
            sb.AppendLine("CompanyName: " + CompanyName);
            sb.AppendLine("ProductName: " + ProductName);
            sb.AppendLine("iPhoneBundleIdentifier: " + iPhoneBundleIdentifier);

            return sb.ToString ();
        }

        private void Load (string content)
        {
            using (var sr = new StringReader(content))
            {
                // Empty content makes ReadLine return null, which also fails this check. The
                // exception is not caught here, so it escapes the constructor and Awake.
                if (sr.ReadLine() != "[BuildInfo]")
                    throw new Exception("Not a BuildInfo");

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line == string.Empty)
                        continue;

                    // Only the first colon splits, so "AppVersion: 1.2:rc" gives the key
                    // "AppVersion" and the value "1.2:rc". The key is not trimmed, so a space
                    // before the colon leaves it unmatched and it is ignored like any unknown key.
                    var index = line.IndexOf(':');
                    if (index == -1)
                        continue;

                    var key = line.Substring(0, index);
                    var value = line.Substring(index + 1).Trim();

                    switch (key)
                    {
                        case "AppVersion":
                            AppVersion = value;
                            break;
                        case "BuildNumber":
                            BuildNumber = value;
                            break;
                        case "BuildDate":
                            BuildDate = value;
                            break;
                        case "IsRetail":
                            // bool.Parse accepts "True" or "False" in any case and throws
                            // FormatException for anything else.
                            IsRetail = bool.Parse(value);
                            break;
                        case "IsUnityDevelopment":
                            IsUnityDevelopment = bool.Parse(value);
                            break;
                        case "CompanyName":
                            CompanyName = value;
                            break;
                        case "ProductName":
                            ProductName = value;
                            break;
                        case "iPhoneBundleIdentifier":
                            iPhoneBundleIdentifier = value;
                            break;
                    }
                }
            }
        }
    }
}
