// Stand-in model classes of the support server's client, with the members that the program uses.
using System.Collections.Generic;

namespace ZendeskApi_v2.Models.Users
{
    /// <summary>
    /// These are plain classes; the real ZendeskApi_v2 models declare many more properties, along
    /// with JSON mapping attributes.
    /// </summary>
    public class User
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Role { get; set; }

        public bool Verified { get; set; }

        public string Notes { get; set; }
    }

    public class IndividualUserResponse
    {
        public User User { get; set; }
    }

    public class GroupUserResponse
    {
        public IList<User> Users { get; set; }

        public long Count { get; set; }
    }
}

namespace ZendeskApi_v2.Models.Shared
{
    public class ZenFile
    {
        public string ContentType { get; set; }

        public string FileName { get; set; }

        public byte[] FileData { get; set; }
    }

    public class Upload
    {
        public string Token { get; set; }
    }
}

namespace ZendeskApi_v2.Models.Tickets
{
    public class Ticket
    {
        public long? Id { get; set; }

        public long? RequesterId { get; set; }

        public string Subject { get; set; }

        public IList<string> Tags { get; set; }

        public Comment Comment { get; set; }

        public IList<string> CollaboratorEmails { get; set; }

        public IList<CustomField> CustomFields { get; set; }
    }

    public class Comment
    {
        public string Body { get; set; }

        public bool Public { get; set; }

        public IList<string> Uploads { get; set; }
    }

    public class CustomField
    {
        public long Id { get; set; }

        public object Value { get; set; }
    }

    public class IndividualTicketResponse
    {
        public Ticket Ticket { get; set; }
    }
}

namespace ZendeskApi_v2.Models.Articles
{
    public class Result
    {
        public string Title { get; set; }

        public string HtmlUrl { get; set; }
    }

    public class ArticleSearchResults
    {
        public IList<Result> Results { get; set; }

        public long Count { get; set; }
    }
}
