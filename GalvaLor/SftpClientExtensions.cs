using System;
using Renci.SshNet;

namespace GalvaLor
{
internal static class SftpClientExtensions
{
	/// <summary>
	/// Creates each missing folder of the path in turn, so "out/2024/in" creates "out", then
	/// "out/2024", then "out/2024/in".
	/// </summary>
	public static void CreateDirectoryRecursively(this SftpClient client, string directory)
	{
		var current = directory.StartsWith("/", StringComparison.Ordinal) ? "/" : string.Empty;
		foreach (var folder in directory.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
		{
			current += folder;
			if (!client.Exists(current))
			{
				client.CreateDirectory(current);
			}
			current += "/";
		}
	}
}
}
