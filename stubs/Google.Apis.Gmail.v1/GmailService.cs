// Stand-in for the Gmail API client (Google.Apis.Gmail.v1): the service, its scopes and the
// users.getProfile, users.labels.create/list, users.messages.modify and users.messages.insert
// (media upload) calls that GmailOAuthHelper.cs makes. They are real REST calls to the Gmail
// API's JSON endpoints, made by the real Google.Apis request classes (ClientServiceRequest,
// ResumableUpload) through the service's HttpClient, which carries the user credential, against
// the service's BaseUri (BaseClientService.Initializer.BaseUri overrides it).
using System;
using System.Collections.Generic;
using System.IO;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;

namespace Google.Apis.Gmail.v1
{
	public class GmailService : BaseClientService
	{
		public GmailService(Initializer initializer) : base(initializer)
		{
			BaseUri = GetEffectiveUri(BaseUriOverride, "https://gmail.googleapis.com/");
			Users = new UsersResource(this);
		}

		public override string Name => "gmail";

		public override string BaseUri { get; }

		public override string BasePath => "";

		public override IList<string> Features => Array.Empty<string>();

		public virtual UsersResource Users { get; }

		/// <summary>The OAuth 2.0 scopes of the Gmail API that this project asks for.</summary>
		public class Scope
		{
			public const string GmailReadonly = "https://www.googleapis.com/auth/gmail.readonly";
			public const string GmailLabels = "https://www.googleapis.com/auth/gmail.labels";
			public const string GmailInsert = "https://www.googleapis.com/auth/gmail.insert";
		}
	}

	/// <summary>One JSON call: method and path (below BaseUri) fixed, the body sent as JSON.</summary>
	public class GmailRequest<TResponse> : ClientServiceRequest<TResponse>
	{
		private readonly string httpMethod, path;
		private readonly object body;

		internal GmailRequest(IClientService service, string httpMethod, string path, object body) : base(service)
		{
			this.httpMethod = httpMethod;
			this.path = path;
			this.body = body;
			InitParameters();
		}

		public override string MethodName => path;

		public override string HttpMethod => httpMethod;

		public override string RestPath => path;

		protected override object GetBody() => body;
	}

	public class UsersResource
	{
		private readonly IClientService service;

		public UsersResource(IClientService service)
		{
			this.service = service;
			Labels = new LabelsResource(service);
			Messages = new MessagesResource(service);
		}

		public virtual LabelsResource Labels { get; }

		public virtual MessagesResource Messages { get; }

		/// <summary>The path of a user's part of the API, e.g. "gmail/v1/users/me/labels".</summary>
		internal static string PathOf(string userId, string rest) => "gmail/v1/users/" + Uri.EscapeDataString(userId) + "/" + rest;

		public virtual GmailRequest<Profile> GetProfile(string userId) => new GmailRequest<Profile>(service, "GET", PathOf(userId, "profile"), null);

		public class LabelsResource
		{
			private readonly IClientService service;

			public LabelsResource(IClientService service) { this.service = service; }

			public virtual GmailRequest<Label> Create(Label body, string userId) => new GmailRequest<Label>(service, "POST", PathOf(userId, "labels"), body);

			public virtual GmailRequest<ListLabelsResponse> List(string userId) => new GmailRequest<ListLabelsResponse>(service, "GET", PathOf(userId, "labels"), null);
		}

		public class MessagesResource
		{
			private readonly IClientService service;

			public MessagesResource(IClientService service) { this.service = service; }

			public virtual GmailRequest<Message> Modify(ModifyMessageRequest body, string userId, string id) =>
				new GmailRequest<Message>(service, "POST", PathOf(userId, "messages/" + Uri.EscapeDataString(id) + "/modify"), body);

			/// <summary>Uploads the raw RFC 822 message in stream, with body as its metadata (labels).</summary>
			public virtual InsertMediaUpload Insert(Message body, string userId, Stream stream, string contentType) =>
				new InsertMediaUpload(service, body, userId, stream, contentType);

			public class InsertMediaUpload : ResumableUpload<Message, Message>
			{
				public InsertMediaUpload(IClientService service, Message body, string userId, Stream stream, string contentType)
					: base(service, "upload/" + PathOf(userId, "messages"), "POST", stream, contentType)
				{
					Body = body;
				}

				public enum InternalDateSourceEnum
				{
					[StringValue("dateHeader")]
					DateHeader,
				}

				[RequestParameter("internalDateSource", RequestParameterType.Query)]
				public virtual InternalDateSourceEnum? InternalDateSource { get; set; }
			}
		}
	}
}
