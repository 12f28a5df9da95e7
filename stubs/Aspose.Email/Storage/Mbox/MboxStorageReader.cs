// Stand-in for Aspose.Email.Storage.Mbox (MboxLoadOptions, MboxStorageReader,
// MboxrdStorageReader): reads the messages of an MBOX file one by one with MimeKit's MimeParser
// in MBOX mode (mboxrd: the '>' quoting of "From " lines in text bodies is taken off).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
	public class MboxLoadOptions
	{
	}

	public abstract class MboxStorageReader : IDisposable
	{
		private readonly Stream _stream;
		private readonly bool _ownsStream;
		private readonly long _start;
		private readonly MimeParser _parser;

		protected MboxStorageReader(Stream stream, bool ownsStream)
		{
			_stream = stream;
			_ownsStream = ownsStream;
			_start = stream.Position;
			_parser = new MimeParser(stream, MimeFormat.Mbox);
		}

		/// <summary>The next message, or null at the end of the file.</summary>
		public MailMessage ReadNextMessage()
		{
			try
			{
				return _parser.IsEndOfStream ? null : new MailMessage(Unescape(_parser.ParseMessage()));
			}
			catch (FormatException)
			{
				return null; // no further "From " line (MimeParser's only error in MBOX mode): no more messages
			}
		}

		// mboxrd quotes body lines starting with "From " (or ">From ", ...) with one more '>': take it off.
		private static MimeMessage Unescape(MimeMessage message)
		{
			foreach (TextPart part in message.BodyParts.OfType<TextPart>().Where(p => p.Content != null && p.ContentTransferEncoding != ContentEncoding.Base64))
			{
				string text = part.Text;
				string unescaped = Regex.Replace(text, "(?m)^>(>*From )", "$1");
				if (unescaped != text)
					part.SetText(part.ContentType.Charset ?? "us-ascii", unescaped);
			}
			return message;
		}

		/// <summary>
		/// Counts the "From " separator lines from where the reader started (as the MBOX parser
		/// splits messages); the read position of later ReadNextMessage calls is kept.
		/// </summary>
		public int GetTotalItemsCount()
		{
			long position = _stream.Position;
			try
			{
				_stream.Position = _start;
				int count = 0;
				int matched = 0; // bytes of "From " matched at the start of the current line, -1 if none
				byte[] buffer = new byte[81920];
				int read;
				while ((read = _stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					for (int i = 0; i < read; i++)
					{
						if (matched >= 0 && buffer[i] == (byte)"From "[matched])
						{
							if (++matched == 5)
							{
								count++;
								matched = -1;
							}
						}
						else
							matched = -1;
						if (buffer[i] == (byte)'\n')
							matched = 0;
					}
				}
				return count;
			}
			finally
			{
				_stream.Position = position;
			}
		}

		public void Dispose()
		{
			if (_ownsStream)
				_stream.Dispose();
		}
	}

	public class MboxrdStorageReader : MboxStorageReader
	{
		public MboxrdStorageReader(Stream stream, MboxLoadOptions options) : base(stream, false) { }

		public MboxrdStorageReader(string path, MboxLoadOptions options) : base(File.OpenRead(path), true) { }
	}
}
