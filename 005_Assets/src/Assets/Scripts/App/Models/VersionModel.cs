/*
 * Holds the JSON shape of the saved version file and a value type for comparing dotted versions. A
 * part set to -1 counts as absent: ToString stops at the first negative part, and comparisons rank
 * -1 below any parsed number.
 */
using System;

namespace CalraTo.App.Models
{
	public class VersionFileModel
	{
		public string Version { get; set; }
	}

	public struct VersionModel : IEquatable<VersionModel>
	{
		public int MajorVersion { get; set; }
		public int MinorVersion { get; set; }
		public int Revision { get; set; }

		public override string ToString()
		{
			if (MajorVersion >= 0)
			{
				if (MinorVersion >= 0)
				{
					if (Revision >= 0)
						return string.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, Revision);
					return string.Format("{0}.{1}", MajorVersion, MinorVersion);
				}
				return MajorVersion.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// All three parts must match, so 1.2 (revision -1) is not equal to 1.2.0.
		/// </summary>
		public bool Equals(VersionModel other)
		{
			return MajorVersion.Equals(other.MajorVersion) && MinorVersion.Equals(other.MinorVersion) && Revision.Equals(other.Revision);
		}

		/// <summary>
		/// Compares major, then minor, then revision. For example, 1.2.0 &gt;= 1.2 is true because
		/// 0 &gt;= -1, while 1.2 &gt;= 1.2.0 is false.
		/// </summary>
		public static bool operator >=(VersionModel version1, VersionModel version2)
		{
			if (version1.MajorVersion > version2.MajorVersion)
				return true;

			if (version1.MajorVersion == version2.MajorVersion)
			{
				if (version1.MinorVersion > version2.MinorVersion)
					return true;

				if (version1.MinorVersion == version2.MinorVersion)
				{
					if (version1.Revision >= version2.Revision)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Mirrors &gt;= part by part, so two equal versions satisfy both operators.
		/// </summary>
		public static bool operator <=(VersionModel version1, VersionModel version2)
		{
			if (version1.MajorVersion < version2.MajorVersion)
				return true;

			if (version1.MajorVersion == version2.MajorVersion)
			{
				if (version1.MinorVersion < version2.MinorVersion)
					return true;

				if (version1.MinorVersion == version2.MinorVersion)
				{
					if (version1.Revision <= version2.Revision)
						return true;
				}
			}

			return false;
		}
	}
}
