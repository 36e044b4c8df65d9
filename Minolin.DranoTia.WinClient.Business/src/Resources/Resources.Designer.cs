namespace Minolin.DranoTia.WinClient.Business.Resources;

/// <summary>
/// The WinClient texts (Resources.resx and its cultures); public, since the processors read them.
/// </summary>
public class Resources
{
    private static global::System.Resources.ResourceManager resourceMan;

    public static global::System.Resources.ResourceManager ResourceManager =>
        resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Minolin.DranoTia.WinClient.Business.Resources.Resources", typeof(Resources).Assembly));
}
