// Stand-in for the support server's client. The server can't be had, so each ZendeskApi
// instance keeps its users, uploads, tickets and help-center articles in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZendeskApi_v2.Models.Articles;
using ZendeskApi_v2.Models.Shared;
using ZendeskApi_v2.Models.Tickets;
using ZendeskApi_v2.Models.Users;

namespace ZendeskApi_v2
{
    public class ZendeskApi
    {
        /// <summary>
        /// The url, user and token are ignored and nothing is sent; the real client talks to the
        /// server at url.
        /// </summary>
        public ZendeskApi(string url, string user, string token)
        {
        }

        public UsersRequest Users { get; } = new UsersRequest();

        public AttachmentsRequest Attachments { get; } = new AttachmentsRequest();

        public TicketsRequest Tickets { get; } = new TicketsRequest();

        public HelpCenterRequest HelpCenter { get; } = new HelpCenterRequest();
    }

    public class UsersRequest
    {
        private readonly List<User> users = new List<User>();

        public Task<IndividualUserResponse> CreateUserAsync(User user)
        {
            users.Add(user);
            user.Id = users.Count;
            return Task.FromResult(new IndividualUserResponse { User = user });
        }

        public Task<GroupUserResponse> SearchByEmailAsync(string email)
        {
            List<User> found = users.Where(user => string.Equals(user.Email, email, StringComparison.OrdinalIgnoreCase)).ToList();
            return Task.FromResult(new GroupUserResponse { Users = found, Count = found.Count });
        }
    }

    public class AttachmentsRequest
    {
        public Task<Upload> UploadAttachmentAsync(ZenFile file, string token, int? timeout)
        {
            // The file, token and timeout are ignored, and a new random token is returned instead
            // of one from an upload.
            return Task.FromResult(new Upload { Token = Guid.NewGuid().ToString("N") });
        }
    }

    public class TicketsRequest
    {
        private long lastId;

        public Task<IndividualTicketResponse> CreateTicketAsync(Ticket ticket)
        {
            ticket.Id = ++lastId;
            return Task.FromResult(new IndividualTicketResponse { Ticket = ticket });
        }
    }

    public class HelpCenterRequest
    {
        public ArticlesRequest Articles { get; } = new ArticlesRequest();
    }

    public class ArticlesRequest
    {
        /// <summary>
        /// The articles that the search looks through; empty until some are added.
        /// </summary>
        public List<Result> Published { get; } = new List<Result>();

        public Task<ArticleSearchResults> SearchArticlesForAsync(string query, params object[] filters)
        {
            // The filters are ignored and only titles are searched for the query, whereas the real
            // search runs on the server.
            List<Result> found = Published.Where(article => article.Title.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return Task.FromResult(new ArticleSearchResults { Results = found, Count = found.Count });
        }
    }
}
