// Stand-in for the Gmail API's data classes (Google.Apis.Gmail.v1.Data): the fields of the
// Gmail JSON resources that GmailOAuthHelper.cs reads or sends, under their JSON names.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Google.Apis.Gmail.v1.Data
{
	public class Label
	{
		[JsonProperty("id")]
		public virtual string Id { get; set; }

		[JsonProperty("name")]
		public virtual string Name { get; set; }

		[JsonProperty("labelListVisibility")]
		public virtual string LabelListVisibility { get; set; }

		[JsonProperty("messageListVisibility")]
		public virtual string MessageListVisibility { get; set; }
	}

	public class ListLabelsResponse
	{
		[JsonProperty("labels")]
		public virtual IList<Label> Labels { get; set; }
	}

	public class Message
	{
		[JsonProperty("id")]
		public virtual string Id { get; set; }

		[JsonProperty("labelIds")]
		public virtual IList<string> LabelIds { get; set; }
	}

	public class ModifyMessageRequest
	{
		[JsonProperty("addLabelIds")]
		public virtual IList<string> AddLabelIds { get; set; }
	}

	public class Profile
	{
		[JsonProperty("emailAddress")]
		public virtual string EmailAddress { get; set; }
	}
}
