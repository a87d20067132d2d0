/*
 * Supplies preferences through Preference.Load, handing it one fixed set of three collaborators: a
 * settings loader, a settings writer and a recursive loader. The parameterless constructor wires
 * concrete file, registry, role-check and process-runner accessors. The other constructor accepts
 * injected implementations. Both Load overloads only forward their arguments, together with these
 * collaborators.
 */
using SettingUtilImpl.IO;
using SettingUtilImpl.Model.UseCase;

namespace SettingUtilImpl.Model;

/// <summary>
/// オールインワン
/// </summary>
public class PreferenceLoader : IPreferenceLoader
{
    private IPreferenceSUSettingsLoader Loader { get; }

    private IPreferenceSUSettingsWriter Writer { get; }

    private IPreferenceSUSettingsLoaderRecursively LoaderRecursively { get; }

    public PreferenceLoader()
    {
        var fileAccessor = new FileSystemAccessor();
        var registryLoader = new PreferenceSUSettingsLoaderFromRegistry(new SpecialDirectory(), new RegistryAccessor());
        Loader = new PreferenceSUSettingsLoader(fileAccessor, registryLoader);
        Writer = new PreferenceSUSettingsWriter(fileAccessor, new RoleChecker(), new ProcessRunnerLite());
        // The recursive loader wraps the same Loader instance assigned above, so both read through
        // one file and registry path; this line must stay after Loader is set.
        LoaderRecursively = new PreferenceSUSettingsLoaderRecursively(Loader);
    }

    public PreferenceLoader(IPreferenceSUSettingsLoader loader, IPreferenceSUSettingsWriter writer, IPreferenceSUSettingsLoaderRecursively loaderRecursively)
    {
        Loader = loader;
        Writer = writer;
        LoaderRecursively = loaderRecursively;
    }

    public Preference Load(Preference preference, string? asfalisModuleDirectory = null)
    {
        return Preference.Load(preference, Loader, Writer, LoaderRecursively, asfalisModuleDirectory);
    }

    public Preference Load(string? asfalisModuleDirectory = null, string? appName = null, string? version = null, int user = -1)
    {
        return Preference.Load(Loader, Writer, LoaderRecursively, asfalisModuleDirectory, appName, version, user);
    }
}
