/*
 * Builds the app: registers one shared AuthService and a new LoginPage for each lookup, then
 * exposes the built container through App.Services.
 */
using Alvalio.LesPages;
using Alvalio.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Alvalio
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();

            // AuthService calls relative paths, so its client carries the API's address.
            builder.Services.AddSingleton(new AuthService(new HttpClient { BaseAddress = new Uri(AppSettings.ApiBaseUrl) }));
            builder.Services.AddTransient<LoginPage>();

            var mauiApp = builder.Build();
            // AppShell's login template resolves its page through this, so it has to be set before
            // the shell is created.
            App.Services = mauiApp.Services;
            return mauiApp;
        }
    }
}
