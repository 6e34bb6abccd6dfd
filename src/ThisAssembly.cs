/// <summary>
/// Holds Git metadata as constants: branch, commit hashes, tag, dirty flag and version parts, all
/// strings except IsDirty, with nested classes splitting a base version that matches the tag's
/// 4.8.0 from a semantic version.
/// </summary>
internal class ThisAssembly
{
	public class Git
	{
		public const bool IsDirty = false;
		public const string IsDirtyString = "false";
		public const string Branch = "release-4.8.0-sr4";
		public const string Commit = "df202a305";
		public const string Sha = "df202a3054a7e2e1763744c4dc518f076e855755";
		public const string Commits = "385";
		public const string Tag = "release-4.8.0-sr4";
		public const string BaseTag = "release-4.8.0-sr4";
		public class BaseVersion
		{
			public const string Major = "4";
			public const string Minor = "8";
			public const string Patch = "0";
		}
		public class SemVer
		{
			public const string Major = "4";
			public const string Minor = "8";
			/// <summary>
			/// Set to "385", the same as Commits, rather than BaseVersion.Patch "0".
			/// </summary>
			public const string Patch = "385";
			public const string Label = "";
			public const string DashLabel = "";
			public const string Source = "File";
		}
	}
}
