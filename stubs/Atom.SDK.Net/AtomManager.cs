// STAND-IN: a plain replacement for the VPN engine Atom.SDK.Net.AtomManager, which dials tunnels
// through a Windows service, network drivers and the vendor's servers and is not rebuilt here. It
// dials nothing: it keeps the status a dial would have and raises the engine's events in the order a
// dial passes through them, with only the members that the TelraNex client calls. Its locations come
// from inventory.json beside this assembly, in the shape of the engine's downloaded inventory, and
// while connected it reports each second the bytes this machine's network interfaces have received
// and sent since the connection came up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Atom.Core.Exceptions;
using Atom.Core.Models;
using Atom.Core.Models.ApiModels;
using Atom.SDK.Core;
using Atom.SDK.Core.CustomEventArgs;
using Atom.SDK.Core.CustomEventArgs.AtomShield;
using Atom.SDK.Core.Enumerations;
using Atom.SDK.Core.Models;

namespace Atom.SDK.Net
{
    public class AtomManager
    {
        static readonly VPNState[] DialStates = { VPNState.Init, VPNState.TransportConnecting, VPNState.TransportConnectSucceed, VPNState.AuthAttempt, VPNState.AuthSuccess, VPNState.AtomModeConnect };

        readonly object statusLock = new object();
        VPNStatus status = VPNStatus.Disconnected;
        Location connectedLocation;
        Timer trafficTimer;
        long[] trafficAtConnect;

        public event EventHandler<AtomInitializedEventArgs> AtomInitialized;
        public event EventHandler<AtomDependenciesMissingEventArgs> AtomDependenciesMissing;
        public event EventHandler<ErrorEventArgs> SDKAlreadyInitialized;
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<ConnectedLocationEventArgs> ConnectedLocation;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<DialErrorEventArgs> DialError;
        public event EventHandler<ErrorEventArgs> Redialing;
        public event EventHandler<UnableToAccessInternetEventArgs> OnUnableToAccessInternet;
        public event EventHandler<PacketsTransmittedEventArgs> PacketsTransmitted;
        public event EventHandler<AtomShieldDataEventArgs> AtomShieldDataRecieved;

        public Credentials Credentials { get; set; }

        public VPNProperties VPNProperties { get; private set; }

        public bool AutoRedialOnConnectionDrop { get; set; }

        /// <summary>
        /// Takes the white-labelled names into the SDK core and raises AtomInitialized once the
        /// caller has had the time to subscribe to it.
        /// </summary>
        public static AtomManager Initialize(AtomConfiguration configuration)
        {
            Common.AtomConfiguration = configuration;
            if (!string.IsNullOrWhiteSpace(configuration.ServiceName))
                Common.AtomServiceName = configuration.ServiceName;
            Common.WhiteLabeledAdapterName = configuration.VpnInterfaceName;
            Common.ParentApplicationName = configuration.ApplicationName;
            LoadLocations();

            var manager = new AtomManager();
            Task.Delay(500).ContinueWith(_ => manager.AtomInitialized?.Invoke(manager, new AtomInitializedEventArgs()));
            return manager;
        }

        public VPNStatus GetCurrentVPNStatus()
        {
            lock (statusLock)
                return status;
        }

        public void Connect(VPNProperties vpnProperties)
        {
            if (Credentials == null)
            {
                DialError?.Invoke(this, new DialErrorEventArgs(new AtomException(0, "Credentials are required to connect.")) { Type = DialErrorType.AuthFailed });
                return;
            }

            lock (statusLock)
                status = VPNStatus.Connecting;
            VPNProperties = vpnProperties;

            Task.Run(() =>
            {
                foreach (var state in DialStates)
                {
                    if (GetCurrentVPNStatus() != VPNStatus.Connecting)
                        return;
                    StateChanged?.Invoke(this, new StateChangedEventArgs(state));
                }

                var location = new Location
                {
                    Country = vpnProperties.Country ?? vpnProperties.City?.Country,
                    City = vpnProperties.City,
                    Server = vpnProperties.DedicatedHostName,
                };
                var traffic = ReadTraffic();
                lock (statusLock)
                {
                    if (status != VPNStatus.Connecting)
                        return;
                    status = VPNStatus.Connected;
                    connectedLocation = location;
                    trafficAtConnect = traffic;
                    trafficTimer = new Timer(_ => ReportTraffic(), null, 1000, 1000);
                }

                StateChanged?.Invoke(this, new StateChangedEventArgs(VPNState.AtomModeConnected));
                Connected?.Invoke(this, new ConnectedEventArgs { ConnectionDetails = new ConnectionDetails { Country = location.Country?.Name } });
                ConnectedLocation?.Invoke(this, new ConnectedLocationEventArgs { ConnectedLocation = location });
            });
        }

        public void Disconnect()
        {
            if (!EndConnection(VPNStatus.Connected))
                return;
            StateChanged?.Invoke(this, new StateChangedEventArgs(VPNState.AtomDisconnecting));
            StateChanged?.Invoke(this, new StateChangedEventArgs(VPNState.AtomModeDisconnected));
            Disconnected?.Invoke(this, new DisconnectedEventArgs(false));
        }

        public void Cancel()
        {
            if (!EndConnection(VPNStatus.Connecting))
                return;
            StateChanged?.Invoke(this, new StateChangedEventArgs(VPNState.AtomUserCancelled));
            Disconnected?.Invoke(this, new DisconnectedEventArgs(true));
        }

        public void ReConnect()
        {
            var properties = VPNProperties;
            if (properties == null)
                return;
            Disconnect();
            Connect(properties);
        }

        bool EndConnection(VPNStatus from)
        {
            lock (statusLock)
            {
                if (status != from)
                    return false;
                status = VPNStatus.Disconnected;
                connectedLocation = null;
                trafficTimer?.Dispose();
                trafficTimer = null;
                return true;
            }
        }

        static void LoadLocations()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(AtomManager).Assembly.Location), "inventory.json");
            var body = Newtonsoft.Json.JsonConvert.DeserializeObject<Inventory>(System.IO.File.ReadAllText(path)).body;
            Common.Countries = body.Countries.Select(c => new Country { CountrySlug = c.Iso, ISOCode = c.Iso, Name = c.Name, Latitude = c.Latitude, Longitude = c.Longitude, Protocols = ToProtocols(c.Protocols) }).ToList();
            Common.Cities = body.Cities.Select(c => new City { Id = c.Id, Name = c.Name, CountrySlug = c.Country, Country = Common.Countries.FirstOrDefault(country => country.CountrySlug == c.Country), Protocols = ToProtocols(c.Protocols) }).ToList();
        }

        static List<Protocol> ToProtocols(Inventory.Protocol[] protocols) => protocols?.Select(p => new Protocol(p.Name)).ToList();

        // Bytes received and sent by every network interface but the loopback, since it came up.
        static long[] ReadTraffic()
        {
            var traffic = new long[2];
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                var statistics = nic.GetIPv4Statistics();
                traffic[0] += statistics.BytesReceived;
                traffic[1] += statistics.BytesSent;
            }
            return traffic;
        }

        void ReportTraffic()
        {
            long[] start;
            lock (statusLock)
            {
                if (status != VPNStatus.Connected)
                    return;
                start = trafficAtConnect;
            }
            var now = ReadTraffic();
            PacketsTransmitted?.Invoke(this, new PacketsTransmittedEventArgs { BytesReceived = now[0] - start[0], BytesSent = now[1] - start[1] });
        }

        public List<City> GetCities()
        {
            return Common.Cities?.ToList() ?? new List<City>();
        }

        public Location GetRecommendedLocation()
        {
            var country = Common.Countries?.FirstOrDefault();
            return country == null ? null : new Location { Country = country };
        }

        public Location GetConnectedLocation()
        {
            lock (statusLock)
                return connectedLocation;
        }

        // With no tunnel and no firewall there is nothing for the kill switch or split tunnelling to change.
        public Task EnableIKS() => Task.CompletedTask;

        public Task DisableIKS() => Task.CompletedTask;

        public void ApplySplitTunneling(IEnumerable<SplitApplication> applications)
        {
        }
    }
}
