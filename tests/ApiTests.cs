/*
 * Runs the whole app in memory through WebApplicationFactory against its own SQLite file. The
 * constructor seeds two articles and one category. Each test adds link rows directly through Db or
 * Link, then calls the API with a client whose unsigned Bearer token names the application. It
 * reads back only the "data" part of the response envelope. xUnit builds a new instance for every
 * test, so each test gets a fresh database file, which Dispose deletes.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using SERP.ContentService.Business;
using SERP.ContentService.Entities;
using Xunit;

namespace SERP.ArticlesService.Tests
{
    public class ApiTests : IDisposable
    {
        /// <summary>
        /// A unique file per instance keeps tests from seeing each other's rows.
        /// </summary>
        private readonly string _db = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");
        private readonly WebApplicationFactory<Program> _factory;
        private readonly Guid _app = Guid.NewGuid(), _category = Guid.NewGuid();
        private readonly Guid _first = Guid.Parse("00000000-0000-0000-0000-000000000001"), _second = Guid.Parse("00000000-0000-0000-0000-000000000002");

        public ApiTests()
        {
            _factory = new WebApplicationFactory<Program>()
                .WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:Content", $"Data Source={_db}"));
            Db(db =>
            {
                db.Articles.AddRange(new Article { Id = _first, Title = "A" }, new Article { Id = _second, Title = "B" });
                db.Categories.Add(new Category { Id = _category, Code = "news" });
            });
        }

        public void Dispose()
        {
            _factory.Dispose();
            // Pooled connections keep the SQLite file open; clearing them releases it so it can be
            // deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(_db);
        }

        /// <summary>
        /// Each call gets its own scope and context and commits afterwards, so assertions read
        /// fresh rows rather than the app's tracked entities.
        /// </summary>
        private void Db(Action<ContentDbContext> action)
        {
            using var scope = _factory.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<ContentDbContext>();
            action(db);
            db.SaveChanges();
        }

        private void Link(Guid app, Guid article, int order) =>
            Db(db => db.ArticleObjectRelations.Add(new ArticleObjectRelation { ApplicationId = app, ArticleId = article, CategoryId = _category, Order = order }));

        private HttpClient Client(Guid app)
        {
            var client = _factory.CreateClient();
            // The payload is JSON with the applicationId claim. The signature part is arbitrary
            // text, because the request helper decodes only the middle part once it finds three
            // dot-separated parts.
            var payload = Base64UrlTextEncoder.Encode(Encoding.UTF8.GetBytes($"{{\"applicationId\":\"{app}\"}}"));
            client.DefaultRequestHeaders.Add("Authorization", $"Bearer e30.{payload}.signature");
            return client;
        }

        private async Task<JsonElement> Get(string url, HttpStatusCode status = HttpStatusCode.OK, HttpClient client = null)
        {
            var response = await (client ?? Client(_app)).GetAsync(url);
            Assert.Equal(status, response.StatusCode);
            // Property names are camelCase, as ASP.NET Core serializes them by default.
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data");
        }

        private static string[] Titles(JsonElement page) => page.GetProperty("content").EnumerateArray().Select(x => x.GetProperty("title").GetString()).ToArray();

        /// <summary>
        /// A POST and then a PUT for the same key must leave exactly one row holding the PUT's
        /// values. That shows the second save updated the link rather than adding another. The
        /// expected row takes one id from the URL and the other from the body.
        /// </summary>
        private async Task SaveTwice(string url, object post, object put)
        {
            var client = Client(_app);
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync(url, new[] { post })).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync(url, new[] { put })).StatusCode);
            Db(db => Assert.Equivalent(new[] { new { ApplicationId = _app, ArticleId = _first, CategoryId = _category, IsMainCategory = false, Order = 3 } },
                db.ArticleObjectRelations.ToList()));
        }

        [Fact]
        public async Task ListsTheCategoriesOfAnArticle()
        {
            Link(_app, _first, 1);
            var page = await Get($"/v1/articles/{_first}/categories");
            Assert.Equal(_category, page.GetProperty("content")[0].GetProperty("categoryId").GetGuid());
        }

        [Fact]
        public Task SavesTheCategoriesOfAnArticle() => SaveTwice($"/v1/articles/{_first}/categories",
            new { categoryId = _category, isMainCategory = true, order = 1 }, new { categoryId = _category, isMainCategory = false, order = 3 });

        [Fact]
        public async Task ListsTheArticlesOfACategoryInOrder()
        {
            Link(_app, _first, 2);
            Link(_app, _second, 1);
            // A has Order 2 and B has Order 1, so B comes first: links are ordered by Order, not
            // by title.
            Assert.Equal(new[] { "B", "A" }, Titles(await Get($"/v1/categories/{_category}/articles")));
        }

        [Fact]
        public async Task ListsTheArticlesOfACategoryByCode()
        {
            Link(_app, _first, 1);
            // The code "news" resolves to the category seeded in the constructor.
            Assert.Equal(new[] { "A" }, Titles(await Get("/v1/categories/by-code/news/articles")));
        }

        [Fact]
        public Task SavesTheArticlesOfACategory() => SaveTwice($"/v1/categories/{_category}/articles",
            new { articleId = _first, isMainCategory = true, order = 1 }, new { articleId = _first, isMainCategory = false, order = 3 });

        [Fact]
        public async Task ApplicationHeaderWinsAndOtherApplicationsStayOut()
        {
            var other = Guid.NewGuid();
            Link(_app, _first, 1);
            Link(other, _second, 1);
            var client = Client(_app);
            // The token names _app but the header names other. Getting only "B" shows the header's
            // application is used and _app's link to A is left out.
            client.DefaultRequestHeaders.Add("X-ApplicationId", other.ToString());
            Assert.Equal(new[] { "B" }, Titles(await Get($"/v1/categories/{_category}/articles", client: client)));
        }

        [Fact]
        public async Task RequestWithoutTokenIsUnauthorized()
        {
            // With no Authorization header the request helper finds no user, so ApiControllerBase
            // answers 401.
            var response = await _factory.CreateClient().GetAsync($"/v1/articles/{_first}/categories");
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task MalformedFilterOrUnknownSortIsBadRequest()
        {
            await Get($"/v1/articles/{_first}/categories?filter=%7Bbad", HttpStatusCode.BadRequest);
            // "nothing" matches no property of ArticleBaseModel, so Paging throws
            // ArgumentException, which becomes a 400 response.
            await Get($"/v1/articles/{_first}/categories?sort=nothing", HttpStatusCode.BadRequest);
        }

        [Fact]
        public async Task PagesAndSortsDescending()
        {
            Link(_app, _first, 1);
            Link(_app, _second, 2);
            // Sorting "-title" gives B then A. Page 2 at size 1 skips one row and returns A. Two
            // rows give (2 + 1 - 1) / 1 = 2 pages.
            var page = await Get($"/v1/categories/{_category}/articles?page=2&size=1&sort=-title");
            Assert.Equal(new[] { "A" }, Titles(page));
            Assert.Equal(2, page.GetProperty("totalElements").GetInt32());
            Assert.Equal(2, page.GetProperty("totalPages").GetInt32());
        }
    }
}
