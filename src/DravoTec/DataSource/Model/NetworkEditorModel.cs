using System.Collections.ObjectModel;
using System.Net;
using DynamicData;
using ReactiveUI;
using CyriNor.DataObjects.Network;

namespace DravoTec.DataSource.Model;

/// <summary>
/// Provides a model for editing network configuration settings, including network adapters, IP addresses,
/// DNS servers, and routes. Enables bidirectional data binding for use in user interfaces that manage
/// network resources.
/// </summary>
public class NetworkEditorModel : ReactiveObject
{
    private Guid _id = Guid.Empty;
    /// <summary>
    /// Placeholder name shown until Apply sets the adapter's name.
    /// </summary>
    private string _name = "XYZ";
    private string _addNameServerName = string.Empty;
    private bool _isVisible;

    private NetworkAdapter _adapter;
    private IPAddress _addIpAddress;
    private int _addIpMask;
    private IPAddress _addRouteGateway;
    private int _addRouteNetworkMask;
    private IPAddress _addRouteNetworkAddress;
    private string _physicalAddress = string.Empty;
    private ENetworkDeviceType _type;

    private bool _useDhcpV4;
    private bool _useDhcpV6;

    /// <summary>
    /// Gets or sets a value indicating whether the network editor is visible.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    /// <summary>
    /// Gets a collection of IP network addresses associated with the network configuration.
    /// </summary>
    public ObservableCollection<IPNetworkAddress> Addresses { get; } = new();

    /// <summary>
    /// Gets the collection of name servers used for host name resolution.
    /// </summary>
    public ObservableCollection<string> NameServers { get; } = new();

    /// <summary>
    /// Gets the collection of IP routes configured for the model.
    /// </summary>
    public ObservableCollection<IpRoute> Routes { get; } = new();

    /// <summary>
    /// Gets or sets the unique identifier for the network.
    /// </summary>
    public Guid Id
    {
        get => _id;
        set => this.RaiseAndSetIfChanged(ref _id, value);
    }

    /// <summary>
    /// Gets or sets the network type associated with this instance.
    /// </summary>
    public ENetworkDeviceType Type
    {
        get => _type;
        set => this.RaiseAndSetIfChanged(ref _type, value);
    }

    /// <summary>
    /// Gets or sets the name associated with this instance.
    /// </summary>
    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether DHCPv4 is used.
    /// </summary>
    public bool UseDhcpV4
    {
        get => _useDhcpV4;
        set => this.RaiseAndSetIfChanged(ref _useDhcpV4, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether DHCPv6 is used for network configuration.
    /// </summary>
    public bool UseDhcpV6
    {
        get => _useDhcpV6;
        set => this.RaiseAndSetIfChanged(ref _useDhcpV6, value);
    }
    
    /// <summary>
    /// Gets or sets the IP address to be added for network or device configuration.
    /// </summary>
    public IPAddress AddIpAddress
    {
        get => _addIpAddress;
        set => this.RaiseAndSetIfChanged(ref _addIpAddress, value);
    }

    /// <summary>
    /// Gets or sets the subnet mask length (in bits) to be applied to the next IP address that will be added.
    /// </summary>
    public int AddIpMask
    {
        get => _addIpMask;
        set => this.RaiseAndSetIfChanged(ref _addIpMask, value);
    }

    /// <summary>
    /// Gets or sets the name server that will be added to the list.
    /// </summary>
    public string AddNameServerName
    {
        get => _addNameServerName;
        set => this.RaiseAndSetIfChanged(ref _addNameServerName, value);
    }
    

    /// <summary>
    /// Gets or sets the IP address of the gateway for routing outgoing network traffic.
    /// </summary>
    public IPAddress AddRouteGateway
    {
        get => _addRouteGateway;
        set => this.RaiseAndSetIfChanged(ref _addRouteGateway, value);
    }

    /// <summary>
    /// Gets or sets the IP address of the network for which the route will be added.
    /// </summary>
    public IPAddress AddRouteNetworkAddress
    {
        get => _addRouteNetworkAddress;
        set => this.RaiseAndSetIfChanged(ref _addRouteNetworkAddress, value);
    }

    /// <summary>
    /// Gets or sets the subnet mask length (in bits) for the network address.
    /// </summary>
    public int AddRouteNetworkMask
    {
        get => _addRouteNetworkMask;
        set => this.RaiseAndSetIfChanged(ref _addRouteNetworkMask, value);
    }

    /// <summary>
    /// Gets or sets the physical address used for network communication.
    /// </summary>
    public string PhysicalAddress
    {
        get => _physicalAddress;
        set => this.RaiseAndSetIfChanged(ref _physicalAddress, value);
    }

    /// <summary>
    /// Applies the specified network adapter settings to the current adapter configuration.
    /// </summary>
    public void Apply(NetworkAdapter adapter)
    {
        ArgumentNullException.ThrowIfNull(adapter);
        this._adapter   = adapter;

        // ReactiveUI-properties synchron halten
        Id              = adapter.Id;
        Name            = adapter.Name;
        Type            = adapter.Type;
        PhysicalAddress = adapter.PhysicalAddress;
        // Without a configuration, DHCPv4 defaults to on and DHCPv6 to off.
        UseDhcpV4       = adapter.Configuration?.UseDynamicalIpV4 ?? true;
        UseDhcpV6       = adapter.Configuration?.UseDynamicalIpV6 ?? false;

        // Adresslisten mit ObservableCollection synchron halten
        Addresses.Clear();
        // Lists are cleared before the null check, so an adapter without configuration leaves all
        // three empty rather than keeping the previous adapter's entries.
        NameServers.Clear();
        Routes.Clear();
        
        if (adapter.Configuration is null)
            return;
        
        // A null list inside a configuration adds nothing.
        Addresses.AddRange(adapter.Configuration.Addresses   ?? new List<IPNetworkAddress>());
        NameServers.AddRange(adapter.Configuration.Nameservers ?? new List<string>());
        Routes.AddRange(adapter.Configuration.Routes ?? new List<IpRoute>());
    }
}
