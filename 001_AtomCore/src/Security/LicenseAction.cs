/*
 * Carries one licence request: which activation or deactivation to perform, the key it applies to,
 * and, for the offline kinds, a response file path.
 */
namespace Atom.Core.Security;

public class LicenseAction
{
    private ActionType _action;
    private string _licenseKey;
    private string _offlineResponseFilePath;

    public LicenseAction()
    {
    }
    
    public ActionType Action 
    {
        get => _action;
        set => _action = value;
    }
    
    public string LicenseKey 
    {
        get => _licenseKey;
        set => _licenseKey = value;
    }
    
    public string OfflineResponseFilePath 
    {
        get => _offlineResponseFilePath;
        set => _offlineResponseFilePath = value;
    }
    
    /// <summary>
    /// Online and offline variants of each operation.
    /// </summary>
    public enum ActionType
    {
        ActivateOnline,
        DeactivateOnline,
        ActivateOffline,
        DeactivateOffline
    }
}
