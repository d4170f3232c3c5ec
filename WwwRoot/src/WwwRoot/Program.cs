/*
 * Builds and runs a server-side Blazor host on Razor Pages, sharing one FruitCapService instance
 * across the app.
 */
using FruitCap;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.Services.AddSingleton<FruitCapService>();

var app = builder.Build();

app.UseStaticFiles();
app.UseRouting();
app.MapBlazorHub();
// Requests that match no static file or mapped endpoint fall back to the /_Host page.
app.MapFallbackToPage("/_Host");

app.Run();
