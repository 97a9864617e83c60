/*
 * Builds the web host. It registers controllers, API versioning with 1.0 as the default, and the
 * SQLite context from the "Content" connection string. The repository and service are scoped, so
 * within one request they share that request's context.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SERP.ContentService.Business;
using SERP.Framework.ApiUtils.Utils;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddApiVersioning(options => options.DefaultApiVersion = new ApiVersion(1, 0));
builder.Services.AddDbContext<ContentDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Content")));
builder.Services.AddScoped<IArticleObjectRelationRepository, ArticleObjectRelationRepository>();
builder.Services.AddScoped<ICategoryService, CategoryService>();
builder.Services.AddSingleton<IHttpRequestHelper, HttpRequestHelper>();

var app = builder.Build();
// Creates the tables at startup when the database has none. EnsureCreated applies no migrations
// and leaves an existing schema unchanged.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<ContentDbContext>().Database.EnsureCreated();
}
app.MapControllers();
app.Run();
