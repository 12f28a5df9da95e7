// Stand-in for Aspose.Email.Storage.Pst (PersonalStorage, FolderInfo, FileFormatVersion). No
// served package writes Outlook's PST format, so the ".pst" file written here is a ZIP archive:
// a directory entry per folder ("Inbox/", "Inbox/Work/"), each added message as
// "<folder path>/<entry id>.eml" (RFC 822), and the store's display name in "displayname.txt"
// (written when the storage is disposed).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
	public enum FileFormatVersion { Unicode }

	public class PersonalStorage : IDisposable
	{
		private readonly ZipArchive _zip;
		private bool _disposed;

		private PersonalStorage(ZipArchive zip)
		{
			_zip = zip;
			RootFolder = new FolderInfo(this, string.Empty, string.Empty);
		}

		public static PersonalStorage Create(string path, FileFormatVersion version) =>
			new PersonalStorage(new ZipArchive(new FileStream(path, FileMode.CreateNew), ZipArchiveMode.Create));

		public FolderInfo RootFolder { get; }
		public MessageStore Store { get; } = new MessageStore();

		internal void AddEntry(string name, Action<Stream> write)
		{
			using (Stream stream = _zip.CreateEntry(name).Open())
				write?.Invoke(stream);
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			if (Store.DisplayName != null)
				AddEntry("displayname.txt", s => s.Write(Encoding.UTF8.GetBytes(Store.DisplayName)));
			_zip.Dispose();
		}
	}

	public class MessageStore
	{
		internal string DisplayName;

		public void ChangeDisplayName(string displayName) { DisplayName = displayName; }
	}

	public class FolderInfo
	{
		private readonly PersonalStorage _storage;
		private readonly string _path;
		private readonly string _name;
		private readonly List<FolderInfo> _subFolders = new List<FolderInfo>();

		internal FolderInfo(PersonalStorage storage, string path, string name)
		{
			_storage = storage;
			_path = path;
			_name = name;
		}

		public FolderInfo AddSubFolder(string name)
		{
			FolderInfo folder = new FolderInfo(_storage, _path + name + "/", name);
			_storage.AddEntry(folder._path, null);
			_subFolders.Add(folder);
			return folder;
		}

		/// <summary>The direct subfolder with this name, or null.</summary>
		public FolderInfo GetSubFolder(string name, bool ignoreCase) =>
			_subFolders.FirstOrDefault(f => string.Equals(f._name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));

		/// <summary>Writes the message into this folder and returns its entry id.</summary>
		public string AddMessage(MapiMessage message)
		{
			string entryId = Guid.NewGuid().ToString("N");
			_storage.AddEntry(_path + entryId + ".eml", s => message.Source.Save(s, SaveOptions.DefaultEml));
			return entryId;
		}
	}
}
