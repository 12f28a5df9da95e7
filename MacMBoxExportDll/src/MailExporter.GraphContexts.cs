/*
 * Wraps single Microsoft Graph calls on the signed-in user's mailbox in small holder classes:
 * callers set the public fields first, then call the method, which returns the pending Graph task.
 * Every request goes through ConstantsDll.graphClientTar, covering posting an attachment or
 * opening an upload session for one, posting a message into a folder, reading or creating a
 * folder, and listing folders page by page. Folder listings read their Top and Select settings
 * from delegates cached in static fields of a shared singleton. A struct state machine awaits
 * UploadAttachmentAsync and completes a bool task builder with its result.
 */
using Microsoft.Graph;
using Microsoft.Graph.Me.MailFolders;
using Microsoft.Graph.Me.MailFolders.Item.ChildFolders;
using Microsoft.Graph.Me.Messages.Item.Attachments.CreateUploadSession;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using System.IO;
using System.Threading.Tasks;
namespace MacMBoxExport
{
	public partial class MailExporter
	{
		private sealed partial class ConfiguratorCache
		{
			/// <summary>
			/// Shared instance whose two Configure methods are bound into the static delegate
			/// fields below.
			/// </summary>
			public static readonly ConfiguratorCache Instance = new ConfiguratorCache();
			// Bound to the two Configure methods on first use (ChildFoldersQueryContext.GetChildFolders).
			public static System.Action<RequestConfiguration<MailFoldersRequestBuilder.MailFoldersRequestBuilderGetQueryParameters>> MailFoldersConfigurator;
			public static System.Action<RequestConfiguration<ChildFoldersRequestBuilder.ChildFoldersRequestBuilderGetQueryParameters>> ChildFoldersConfigurator;

			/// <summary>
			/// Sets the page size (Top) and fills a Select array with two property names from
			/// StringTable for a listing of top-level folders.
			/// </summary>
			internal void ConfigureMailFoldersQuery(RequestConfiguration<MailFoldersRequestBuilder.MailFoldersRequestBuilderGetQueryParameters> config)
			{
				config.QueryParameters.Top = Support.IntConstants.cf5c29c0b4ad2de64b758cc77d7ee1a3f(8572);
				string[] select = new string[Support.IntConstants.cf5c29c0b4ad2de64b758cc77d7ee1a3f(8576)];
				select[Support.IntConstants.cf5c29c0b4ad2de64b758cc77d7ee1a3f(8580)] = Support.StringTable.GetString(40676);
				select[Support.IntConstants.cf5c29c0b4ad2de64b758cc77d7ee1a3f(8584)] = Support.StringTable.GetString(40681);
				config.QueryParameters.Select = select;
			}

			/// <summary>
			/// Uses the same StringTable entries (40676, 40681) as ConfigureMailFoldersQuery, so
			/// top-level and child listings select the same folder properties.
			/// </summary>
			internal void ConfigureChildFoldersQuery(RequestConfiguration<ChildFoldersRequestBuilder.ChildFoldersRequestBuilderGetQueryParameters> config)
			{
				config.QueryParameters.Top = Support.IntConstants.cf5c29c0b4ad2de64b758cc77d7ee1a3f(8588);
				string[] select = new string[Support.IntConstants.cf5c29c0b4ad2de64b758cc77d7ee1a3f(8592)];
				select[Support.IntConstants.cf5c29c0b4ad2de64b758cc77d7ee1a3f(8596)] = Support.StringTable.GetString(40676);
				select[Support.IntConstants.cf5c29c0b4ad2de64b758cc77d7ee1a3f(8600)] = Support.StringTable.GetString(40681);
				config.QueryParameters.Select = select;
			}
		}

		private sealed class AttachmentPostContext
		{
			public string MessageId;
			public FileAttachment Attachment;

			/// <summary>
			/// Sends the whole attachment in one request under
			/// /me/messages/{MessageId}/attachments, so MessageId and Attachment must be set first.
			/// </summary>
			internal Task<Microsoft.Graph.Models.Attachment> PostAttachment()
			{
				return ConstantsDll.graphClientTar.Me.Messages[MessageId].Attachments.PostAsync(Attachment);
			}
		}

		private sealed class UploadSessionContext
		{
			public CreateUploadSessionPostRequestBody UploadSessionBody;
			public AttachmentPostContext AttachmentContext;

			/// <summary>
			/// Takes the message id from AttachmentContext, so that field must be set before the
			/// call, not just UploadSessionBody.
			/// </summary>
			internal Task<UploadSession> CreateUploadSession()
			{
				return ConstantsDll.graphClientTar.Me.Messages[AttachmentContext.MessageId].Attachments.CreateUploadSession.PostAsync(UploadSessionBody);
			}
		}

		private sealed class MessageCreateContext
		{
			public string FolderId;
			public Message Message;

			/// <summary>
			/// Creates Message inside the folder FolderId.
			/// </summary>
			internal Task<Message> PostMessage()
			{
				return ConstantsDll.graphClientTar.Me.MailFolders[FolderId].Messages.PostAsync(Message);
			}
		}

		private sealed class FolderPathClosure
		{
			public string MailFolderId;

			internal Task<MailFolder> GetMailFolder()
			{
				// Reads the single folder whose id is MailFolderId.
				return ConstantsDll.graphClientTar.Me.MailFolders[MailFolderId].GetAsync();
			}
		}

		private sealed class CreateFolderContext
		{
			public string ParentFolderId;
			public MailFolder Folder;

			internal Task<MailFolder> CreateFolder()
			{
				// An empty id creates a top-level folder. A null id throws on Length, unlike
				// ChildFoldersQueryContext, where null and empty both mean the top level.
				if (ParentFolderId.Length != 0)
				{
					return ConstantsDll.graphClientTar.Me.MailFolders[ParentFolderId].ChildFolders.PostAsync(Folder);
				}
				return ConstantsDll.graphClientTar.Me.MailFolders.PostAsync(Folder);
			}
		}

		private sealed class ChildFoldersQueryContext
		{
			public string ParentFolderKey;

			internal Task<MailFolderCollectionResponse> GetChildFolders()
			{
				// A null or empty key lists top-level folders, otherwise the children of that
				// folder. The ?? assignment binds the cached delegate only when the field is still
				// null.
				if (!string.IsNullOrEmpty(ParentFolderKey))
				{
					return ConstantsDll.graphClientTar.Me.MailFolders[ParentFolderKey].ChildFolders.GetAsync(ConfiguratorCache.ChildFoldersConfigurator ?? (ConfiguratorCache.ChildFoldersConfigurator = ConfiguratorCache.Instance.ConfigureChildFoldersQuery));
				}
				return ConstantsDll.graphClientTar.Me.MailFolders.GetAsync(ConfiguratorCache.MailFoldersConfigurator ?? (ConfiguratorCache.MailFoldersConfigurator = ConfiguratorCache.Instance.ConfigureMailFoldersQuery));
			}
		}

		private sealed class ChildFoldersPageContext
		{
			public string NextLink;
			public ChildFoldersQueryContext QueryContext;

			/// <summary>
			/// Fetches a later page from NextLink. WithUrl replaces the built URL, so the key only
			/// picks the builder type, and no configurator is passed because a Graph next link
			/// already carries the query options.
			/// </summary>
			internal Task<MailFolderCollectionResponse> GetChildFoldersPage()
			{
				if (!string.IsNullOrEmpty(QueryContext.ParentFolderKey))
				{
					return ConstantsDll.graphClientTar.Me.MailFolders[QueryContext.ParentFolderKey].ChildFolders.WithUrl(NextLink).GetAsync();
				}
				return ConstantsDll.graphClientTar.Me.MailFolders.WithUrl(NextLink).GetAsync();
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		private partial struct AttachmentUploadState : System.Runtime.CompilerServices.IAsyncStateMachine
		{
			/// <summary>
			/// 0 means suspended on resultAwaiter and -2 means finished. Any other value starts the
			/// upload.
			/// </summary>
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool> Builder;
			public string MessageId;
			public FileAttachment Attachment;
			public MailExporter Owner;
			public string AttachmentName;
			private UploadSessionContext uploadSessionContext;
			private AttachmentPostContext attachmentContext;
			private System.Runtime.CompilerServices.TaskAwaiter<Microsoft.Graph.Models.Attachment> attachmentAwaiter;
			private System.Runtime.CompilerServices.TaskAwaiter<UploadSession> uploadSessionAwaiter;
			private MemoryStream contentStream;
			private LargeFileUploadTask<FileAttachment> uploadTask;
			private UploadResult<FileAttachment> uploadResult;
			private int stepIndex;
			private object pendingException;
			private int chunkOffset;
			private System.Runtime.CompilerServices.TaskAwaiter<UploadResult<FileAttachment>> uploadResultAwaiter;
			private System.Runtime.CompilerServices.TaskAwaiter voidAwaiter;
			private System.Runtime.CompilerServices.TaskAwaiter<bool> resultAwaiter;

			/// <summary>
			/// Runs the upload through UploadAttachmentAsync (MailExporter.GraphAttachmentUpload.cs) and completes Builder
			/// with its result: the first call starts it, the call after an incomplete await resumes it.
			/// </summary>
			public void MoveNext()
			{
				bool result;
				try
				{
					System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter;
					if (State != 0)
					{
						awaiter = Owner.UploadAttachmentAsync(MessageId, Attachment, AttachmentName).GetAwaiter();
						// When the task is still running, the state and awaiter are saved before
						// scheduling, because the continuation may call MoveNext again at once.
						if (!awaiter.IsCompleted)
						{
							State = 0;
							resultAwaiter = awaiter;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					else
					{
						awaiter = resultAwaiter;
						// Clearing the stored awaiter drops the reference to the finished task.
						resultAwaiter = default;
					}
					result = awaiter.GetResult();
				}
				catch (System.Exception ex)
				{
					// Failures from starting the call or from GetResult both fault the builder,
					// and State -2 marks the machine done.
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult(result);
			}

			public void SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
			{
				// Passes the boxed machine to the builder so later resumptions run on that copy.
				Builder.SetStateMachine(stateMachine);
			}
		}
	}
}
