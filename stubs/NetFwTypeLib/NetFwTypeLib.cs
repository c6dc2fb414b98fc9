// Stand-in for the Windows Firewall type library interop (Interop.NetFwTypeLib), outside code that is
// not served here. It declares only the interfaces, members and enum values that 003's
// FirewallConfiguration and ConfigurationProvider call; the objects behind them are the firewall's COM
// classes, which exist on Windows only (their activation must never be reached under Mono).
using System.Collections;

namespace Interop.NetFwTypeLib
{
    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6
    }

    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_ALLOW = 1
    }

    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL = 0
    }

    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_ANY = 2
    }

    public enum NET_FW_PROFILE_TYPE_
    {
        NET_FW_PROFILE_DOMAIN = 0,
        NET_FW_PROFILE_STANDARD = 1
    }

    /// <summary>The firewall manager (Windows XP style per-profile lists).</summary>
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }

        INetFwProfile GetProfileByType(NET_FW_PROFILE_TYPE_ profileType);
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; }

        INetFwAuthorizedApplications AuthorizedApplications { get; }

        INetFwOpenPorts GloballyOpenPorts { get; }
    }

    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }

        string ProcessImageFileName { get; set; }

        NET_FW_SCOPE_ Scope { get; set; }

        NET_FW_IP_VERSION_ IpVersion { get; set; }

        bool Enabled { get; set; }
    }

    public interface INetFwAuthorizedApplications
    {
        void Add(INetFwAuthorizedApplication app);

        void Remove(string imageFileName);

        INetFwAuthorizedApplication Item(string imageFileName);
    }

    public interface INetFwOpenPort
    {
        string Name { get; set; }

        int Port { get; set; }

        NET_FW_SCOPE_ Scope { get; set; }

        NET_FW_IP_PROTOCOL_ Protocol { get; set; }

        NET_FW_IP_VERSION_ IpVersion { get; set; }

        bool Enabled { get; }
    }

    public interface INetFwOpenPorts : IEnumerable
    {
        void Add(INetFwOpenPort port);

        void Remove(int portNumber, NET_FW_IP_PROTOCOL_ ipProtocol);

        INetFwOpenPort Item(int portNumber, NET_FW_IP_PROTOCOL_ ipProtocol);
    }

    /// <summary>The advanced firewall policy (Vista and later).</summary>
    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }

        int CurrentProfileTypes { get; }

        void EnableRuleGroup(int profileTypesBitmask, string group, bool enable);

        bool IsRuleGroupEnabled(int profileTypesBitmask, string group);
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);

        void Remove(string name);

        INetFwRule Item(string name);
    }

    public interface INetFwRule
    {
        string Name { get; set; }

        string Description { get; set; }

        string ApplicationName { get; set; }

        int Protocol { get; set; }

        string LocalPorts { get; set; }

        string LocalAddresses { get; set; }

        string RemoteAddresses { get; set; }

        NET_FW_RULE_DIRECTION_ Direction { get; set; }

        string InterfaceTypes { get; set; }

        bool Enabled { get; set; }

        string Grouping { get; set; }

        int Profiles { get; set; }

        bool EdgeTraversal { get; set; }

        NET_FW_ACTION_ Action { get; set; }
    }
}
