/*
 * Holds one licence's data as a mutable, serializable object with identity strings, dates kept as
 * text, and overall and per-module user limits. No member validates its value, so nulls are
 * accepted anywhere, and Clone yields a copy whose collections are separate objects.
 */
using System;

namespace Atom.Core.Security;

[Serializable]
public class Licence : ICloneable
{
    private string _applicationName;
    private string _licenceKey;
    private string _customerName;
    private string _hostName;
    private string _macAdress;
    private string _fingerprint;
    private string _delevryDate;
    private string _expirationDate;
    /// <summary>
    /// Nullable so that an unset limit can be told apart from a limit of zero;
    /// MaxUserCountSpecified reports which case holds.
    /// </summary>
    private int? _maxUserCount;
    /// <summary>
    /// Maps a module's Guid to its own user limit; it may be null, and Clone carries a null over as
    /// null.
    /// </summary>
    private SerializableDictionary<Guid, int> _perModuleMaxUserCount;
    private string _appRole;
    private string _dbKey;
    private ListCloneable<string> _thirdPartyLicences;
    private string _versionYear;

    public Licence()
    {
    }
    
    public string ApplicationName
    {
        get => _applicationName;
        set => _applicationName = value;
    }
    
    public string LicenceKey
    {
        get => _licenceKey;
        set => _licenceKey = value;
    }
    
    public string CustomerName
    {
        get => _customerName;
        set => _customerName = value;
    }
    
    public string HostName
    {
        get => _hostName;
        set => _hostName = value;
    }
    
    public string MacAdress
    {
        get => _macAdress;
        set => _macAdress = value;
    }
    
    public string Fingerprint
    {
        get => _fingerprint;
        set => _fingerprint = value;
    }
    
    public string UsbId { get; set; }
    
    public string DelevryDate
    {
        get => _delevryDate;
        set => _delevryDate = value;
    }
    
    public string ExpirationDate
    {
        get => _expirationDate;
        set => _expirationDate = value;
    }
    
    public string SupportExpirationDate { get; set; }
    
    public string AppLevel { get; set; }
    
    public int? MaxUserCount
    {
        get => _maxUserCount;
        set => _maxUserCount = value;
    }

    /// <summary>
    /// True only when a count is set, e.g. false for null but true for 0. It has no setter, so it
    /// always follows MaxUserCount.
    /// </summary>
    public bool MaxUserCountSpecified 
        => _maxUserCount.HasValue;
    
    public SerializableDictionary<Guid, int> PerModuleMaxUserCount
    {
        get => _perModuleMaxUserCount;
        set => _perModuleMaxUserCount = value;
    }

    /// <summary>
    /// Application Role
    /// </summary>
    public string AppRole
    {
        get => _appRole;
        set => _appRole = value;
    }
    
    /// <summary>
    /// Database Server Key
    /// </summary>
    public string DBKey
    {
        get => _dbKey;
        set => _dbKey = value;
    }
    
    public ListCloneable<string> ThirdPartyLicences
    {
        get => _thirdPartyLicences;
        set => _thirdPartyLicences = value;
    }

    public string VersionYear
    {
        get => _versionYear;
        set => _versionYear = value;
    }

    public object Clone()
    {
        // Strings are immutable, so sharing them is enough. The dictionary and list are cloned
        // through their own Clone instead of shared, and the ?. keeps a null collection null
        // instead of throwing. The casts are needed because Clone returns object. The initializer
        // can set the new object's private fields because it runs inside the class.
        return new Licence
        {
            _applicationName = _applicationName,
            _licenceKey = _licenceKey,
            _customerName = _customerName,
            _hostName = _hostName,
            _delevryDate = _delevryDate,
            _macAdress = _macAdress,
            _fingerprint = _fingerprint,
            UsbId = UsbId,
            _expirationDate = _expirationDate,
            SupportExpirationDate = SupportExpirationDate,
            AppLevel = AppLevel,
            _maxUserCount = _maxUserCount,
            _perModuleMaxUserCount = (SerializableDictionary<Guid, int>) _perModuleMaxUserCount?.Clone(),
            _appRole = _appRole,
            _dbKey = _dbKey,
            _thirdPartyLicences = (ListCloneable<string>) _thirdPartyLicences?.Clone(),
            _versionYear = _versionYear
        };
    }
}
