/*
 * Loads the required appsettings.json from the application's base directory, binds its AppSettings
 * section to Configs and validates it with data annotations. The result is exposed through
 * Settings. A thread-safe Lazy runs Load only once, on first access.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;

namespace Obberio;

public sealed class Configs
{
    public bool IsCodeFreeze { get; set; }
}

public static class AppSettings
{
    public static Configs Settings => LazySettings.Value;

    static Configs Load()
    {
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: false)
            .Build();

        var section = configuration.GetSection("AppSettings");
        // A missing AppSettings section binds to null and is turned into an explicit error here.
        var settings = section.Get<Configs>() ?? throw new InvalidOperationException("Missing section 'AppSettings' in appsettings.json.");

        Validator.ValidateObject(settings, new ValidationContext(settings), validateAllProperties: true);
        return settings;
    }

    /// <summary>
    /// Lazy caches an exception thrown by Load, so a failed first load fails again on every later
    /// access.
    /// </summary>
    static readonly Lazy<Configs> LazySettings = new(Load, isThreadSafe: true);
}
