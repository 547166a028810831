// Replaces the frame application's interop assemblies (namespace PWID) and the FDT 1.2 interop
// assembly (namespace Jigfdt.Fdt100), which can't be had here. It holds only the types and members
// that the library in src/ calls, written from those callers.
using System.Drawing;

namespace PWID
{
    public enum PACTwareEnumSaveMode { PACTwareEnumSaveModeAbsolute }

    public enum PACTwareEnumObjectTyp { PACTwareEnumObjectTyp_Plugin }

    public enum PACTwareEnumNodeChangeState { }

    public enum PACTwareEnumNodeOnlineState
    {
        PACTwareEnumNodeOnlineState_Offline,
        PACTwareEnumNodeOnlineState_Connecting,
        PACTwareEnumNodeOnlineState_Online
    }

    public enum PACTwareEnumProjectNodeTyp { PACTwareEnumProjectNodeTyp_DTM, PACTwareEnumProjectNodeTyp_Channel }

    public enum PACTwareEnumUserinterfaceType { PACTwareEnumUserinterfaceType_Parameter, PACTwareEnumUserinterfaceType_Diagnosis }

    public interface IPACTwareDescriptor
    {
        string id { get; }
        PACTwareEnumObjectTyp typ { get; }
        string version { get; }
    }

    public interface IPACTwareKernel
    {
        IPACTwareProject Project();
        IPACTwareCatalogueNodeCollection Catalogue();
    }

    public interface IPACTwareAction
    {
        bool OpenProject( string projectFile, PACTwareEnumSaveMode saveMode );
        bool NewProject( string projectFile, PACTwareEnumSaveMode saveMode );
        bool SaveProject( string path );
    }

    public interface IPACTwareErrorHandler
    {
        void AddEventSink( IPACTwareErrorhandlerEvents sink );
        void RemoveEventSink( IPACTwareErrorhandlerEvents sink );
    }

    public interface IPACTwareErrorhandlerEvents
    {
        void OnAcknowledge();
        void OnAdd( string id );
        void OnClear();
    }

    public interface IPACTwareProject
    {
        IPACTwareProjectNodeCollection Collection { get; }
        bool AddProjectNode( string parentid, string name, string catalogueid, string refid );
        bool RemoveProjectNode( string id, string refid );
        bool DownloadNode( string id, bool flag );
        bool UploadNode( string id, bool flag );
    }

    public interface IPACTwareProject3
    {
        void AddEventSink3( IPACTwareProjectEvents3 sink );
        void RemoveEventSink3( IPACTwareProjectEvents3 sink );
    }

    public interface IPACTwareProjectEvents3
    {
        bool AddProjectNodeValid( string refid, string parentid, string catalogueid );
        bool DisconnectNodeValid( string id );
        void OnAddProjectNode( string refid, string id, bool success );
        void OnChanged( bool changed );
        void OnConnectNode( string id, bool success );
        void OnDisconnectNode( string id, bool success );
        void OnDownloadNode( string id, bool success );
        void OnMoveProjectNode( string id, string newparentid, string oldparentid, bool success );
        void OnProjectNameChanged( string name );
        void OnRemoveProjectNode( string refid, string id, bool success );
        void OnSaveProjectNode( string id, bool success );
        void OnUploadNode( string id, bool success );
        bool RemoveProjectNodeValid( string refid, string id );
    }

    public interface IPACTwareProjectNodeEvents
    {
        void OnCaption( IPACTwareDescriptor descriptor, string caption );
        void OnChangeState( IPACTwareDescriptor descriptor, PACTwareEnumNodeChangeState state );
        void OnIcon( IPACTwareDescriptor descriptor, Icon icon );
        void OnOnlineState( IPACTwareDescriptor descriptor, PACTwareEnumNodeOnlineState state );
        void OnVisible( IPACTwareDescriptor descriptor, bool visible );
    }

    public interface IPACTwareProjectNode
    {
        IPACTwareProjectNodeCollection Childs { get; }
        IPACTwareProjectNodeCollection Parents { get; }
        PACTwareEnumProjectNodeTyp Typ { get; }
        string Tagname { get; }
        object ObjectPointer { get; }
        PACTwareEnumNodeOnlineState OnlineState { get; }
        void AddEventSink( IPACTwareProjectNodeEvents sink );
        void RemoveEventSink( IPACTwareProjectNodeEvents sink );
    }

    public interface IPACTwareProjectNodeInt
    {
        bool Connect();
        bool Disconnect();
    }

    /// <summary>
    /// The collections are 1-based: Item( 1 ) to Item( Count ).
    /// </summary>
    public interface IPACTwareProjectNodeCollection
    {
        int Count { get; }
        IPACTwareProjectNode Item( int index );
    }

    public interface IPACTwareCatalogueNodeCollection
    {
        int Count { get; }
        IPACTwareCatalogueNode Item( int index );
    }

    public interface IPACTwareCatalogueNode
    {
        string Name { get; }
    }

    public interface IPACTwareCatalogueNodeInfo
    {
        string ProgId { get; }
    }

    public interface IPACTwareMenu
    {
        int Count { get; }
        IPACTwareMenuItem Item( int index );
    }

    public interface IPACTwareMenuItem
    {
        PACTwareEnumUserinterfaceType UiTyp { get; }
        string UiTypInfo { get; }
    }
}

namespace Jigfdt.Fdt100
{
    public interface IDtm { }

    public interface IDtmChannel
    {
        IFdtChannelCollection GetChannels();
    }

    public interface IFdtChannelCollection
    {
        int Count { get; }
    }
}
