// A plain stand-in for the frame application that loads a plug-in, which can't be had here: its
// kernel with the driver catalogue and the error handler, the project and its nodes, the device
// drivers (DTMs) behind the nodes and a menu. Every answer is computed from the catalogue and the
// calls it gets, so that the library's code runs in the example and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jigfdt.Fdt100;
using PWID;

namespace Frame
{
    /// <summary>
    /// A list read 1-based through Item, as the frame's collections are. An index out of range gives
    /// null.
    /// </summary>
    public class Items<T> : List<T> where T : class
    {
        public T Item( int index )
        {
            return index >= 1 && index <= Count ? this[index - 1] : null;
        }
    }

    public class NodeList : Items<IPACTwareProjectNode>, IPACTwareProjectNodeCollection { }

    public class CatalogueList : Items<IPACTwareCatalogueNode>, IPACTwareCatalogueNodeCollection { }

    /// <summary>
    /// A menu as the frame hands it to a plug-in, made from its items.
    /// </summary>
    public class Menu : Items<IPACTwareMenuItem>, IPACTwareMenu { }

    public class MenuItem : IPACTwareMenuItem
    {
        public MenuItem( PACTwareEnumUserinterfaceType uiTyp, string uiTypInfo )
        {
            UiTyp = uiTyp;
            UiTypInfo = uiTypInfo;
        }

        public PACTwareEnumUserinterfaceType UiTyp { get; }
        public string UiTypInfo { get; }
    }

    /// <summary>
    /// The sinks of one event source. Removing a sink that isn't held does nothing, and events are
    /// raised to a copy, since sinks are removed while another thread raises.
    /// </summary>
    public class Sinks<T>
    {
        List<T> mSinks = new List<T>();

        public void Add( T sink )
        {
            lock ( mSinks ) { mSinks.Add( sink ); }
        }

        public void Remove( T sink )
        {
            lock ( mSinks ) { mSinks.Remove( sink ); }
        }

        public void Raise( Action<T> raise )
        {
            T[] copy;
            lock ( mSinks ) { copy = mSinks.ToArray(); }
            foreach ( T sink in copy ) {
                raise( sink );
            }
        }
    }

    /// <summary>
    /// What the catalogue entries and the nodes share: an id. The library reads no type or version
    /// of them, so the stand-in has none.
    /// </summary>
    public abstract class Descriptor : IPACTwareDescriptor
    {
        protected Descriptor( string id )
        {
            this.id = id;
        }

        public string id { get; }

        PACTwareEnumObjectTyp IPACTwareDescriptor.typ {
            get { throw new NotSupportedException(); }
        }

        string IPACTwareDescriptor.version {
            get { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// A driver of the catalogue. A field device's has no channels, a communication driver's one or
    /// more. Connecting a device of this driver takes connectTime milliseconds.
    /// </summary>
    public class CatalogueEntry : Descriptor, IPACTwareCatalogueNode, IPACTwareCatalogueNodeInfo
    {
        public CatalogueEntry( string name, string progId, int connectTime, params string[] channels )
            : base( Guid.NewGuid().ToString() )
        {
            Name = name;
            ProgId = progId;
            ConnectTime = connectTime;
            Channels = channels;
        }

        public string Name { get; }
        public string ProgId { get; }
        public int ConnectTime { get; }
        public string[] Channels { get; }
    }

    /// <summary>
    /// The driver object behind a device node: IDtm for every device, IDtmChannel too for a
    /// communication driver.
    /// </summary>
    public class Dtm : IDtm { }

    public class ChannelList : List<string>, IFdtChannelCollection { }

    public class CommunicationDtm : Dtm, IDtmChannel
    {
        ChannelList mChannels = new ChannelList();

        public CommunicationDtm( string[] channels )
        {
            mChannels.AddRange( channels );
        }

        public IFdtChannelCollection GetChannels()
        {
            return mChannels;
        }
    }

    /// <summary>
    /// The kernel: it holds the catalogue and the project, acts on project files and hands errors to
    /// its error sinks.
    /// </summary>
    public class Kernel : IPACTwareKernel, IPACTwareAction, IPACTwareErrorHandler
    {
        CatalogueList mCatalogue = new CatalogueList();
        Project mProject;
        Sinks<IPACTwareErrorhandlerEvents> mErrorSinks = new Sinks<IPACTwareErrorhandlerEvents>();

        public Kernel( params CatalogueEntry[] catalogue )
        {
            mCatalogue.AddRange( catalogue );
            mProject = new Project( this );
        }

        public IPACTwareProject Project()
        {
            return mProject;
        }

        public IPACTwareCatalogueNodeCollection Catalogue()
        {
            return mCatalogue;
        }

        public CatalogueEntry FindEntry( string catalogueid )
        {
            return (CatalogueEntry)mCatalogue.Find( entry => ((CatalogueEntry)entry).id == catalogueid );
        }

        public bool OpenProject( string projectFile, PACTwareEnumSaveMode saveMode )
        {
            return mProject.Open( projectFile );
        }

        public bool NewProject( string projectFile, PACTwareEnumSaveMode saveMode )
        {
            return mProject.New( projectFile );
        }

        public bool SaveProject( string path )
        {
            return mProject.Save( path );
        }

        public void AddEventSink( IPACTwareErrorhandlerEvents sink )
        {
            mErrorSinks.Add( sink );
        }

        public void RemoveEventSink( IPACTwareErrorhandlerEvents sink )
        {
            mErrorSinks.Remove( sink );
        }

        public void AddError()
        {
            string errorId = Guid.NewGuid().ToString();
            mErrorSinks.Raise( sink => sink.OnAdd( errorId ) );
        }
    }

    /// <summary>
    /// The project: every node, devices and channels, in Collection. A device is saved as one line
    /// of its id, catalogue id and parent id.
    /// </summary>
    public class Project : IPACTwareProject, IPACTwareProject3
    {
        Kernel mKernel;
        NodeList mCollection = new NodeList();
        Sinks<IPACTwareProjectEvents3> mSinks = new Sinks<IPACTwareProjectEvents3>();

        public Project( Kernel kernel )
        {
            mKernel = kernel;
        }

        public Kernel Kernel {
            get { return mKernel; }
        }

        public IPACTwareProjectNodeCollection Collection {
            get { return mCollection; }
        }

        public void AddEventSink3( IPACTwareProjectEvents3 sink )
        {
            mSinks.Add( sink );
        }

        public void RemoveEventSink3( IPACTwareProjectEvents3 sink )
        {
            mSinks.Remove( sink );
        }

        public void Raise( Action<IPACTwareProjectEvents3> raise )
        {
            mSinks.Raise( raise );
        }

        public ProjectNode Find( string id )
        {
            return (ProjectNode)mCollection.Find( node => ((ProjectNode)node).id == id );
        }

        /// <summary>
        /// The new device is raised to the sinks before the call returns.
        /// </summary>
        public bool AddProjectNode( string parentid, string name, string catalogueid, string refid )
        {
            ProjectNode device = Add( parentid, catalogueid, Guid.NewGuid().ToString() );
            if ( device == null ) {
                return false;
            }
            mSinks.Raise( sink => sink.OnAddProjectNode( refid, device.id, true ) );
            return true;
        }

        /// <summary>
        /// Adds the device and its channels, a channel's id being the device's with the channel's
        /// number. A null or empty parent id makes a root; a device's id stands for its first
        /// channel. Returns null, adding nothing, for an unknown catalogue id or parent, or a parent
        /// device without channels.
        /// </summary>
        ProjectNode Add( string parentid, string catalogueid, string id )
        {
            CatalogueEntry entry = mKernel.FindEntry( catalogueid );
            ProjectNode parent = String.IsNullOrEmpty( parentid ) ? null : Find( parentid );
            if ( parent != null && parent.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                parent = (ProjectNode)parent.Childs.Item( 1 );
            }
            if ( entry == null || ( parent == null && !String.IsNullOrEmpty( parentid ) ) ) {
                return null;
            }

            ProjectNode device = new ProjectNode( this, id, entry.Name, parent, entry );
            mCollection.Add( device );
            for ( int i = 0; i < entry.Channels.Length; i++ ) {
                mCollection.Add( new ProjectNode( this, id + ":" + (i + 1), entry.Channels[i], device, null ) );
            }
            return device;
        }

        /// <summary>
        /// Removes a device with its channels, unless a channel still holds devices.
        /// </summary>
        public bool RemoveProjectNode( string id, string refid )
        {
            ProjectNode device = Find( id );
            if ( device == null || device.Typ != PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ||
                 device.ChildList.Any( channel => channel.Childs.Count > 0 ) ) {
                return false;
            }

            mCollection.Remove( device );
            mCollection.RemoveAll( node => device.ChildList.Contains( node ) );
            if ( device.Parent != null ) {
                device.Parent.ChildList.Remove( device );
            }
            mSinks.Raise( sink => sink.OnRemoveProjectNode( refid, id, true ) );
            return true;
        }

        public bool DownloadNode( string id, bool flag )
        {
            return Transfer( id, ( sink, success ) => sink.OnDownloadNode( id, success ) );
        }

        public bool UploadNode( string id, bool flag )
        {
            return Transfer( id, ( sink, success ) => sink.OnUploadNode( id, success ) );
        }

        /// <summary>
        /// A transfer succeeds only with the node online; its end is raised on another thread.
        /// </summary>
        bool Transfer( string id, Action<IPACTwareProjectEvents3, bool> raise )
        {
            ProjectNode node = Find( id );
            if ( node == null ) {
                return false;
            }
            Task.Run( () => {
                bool success = node.OnlineState == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Online;
                mSinks.Raise( sink => raise( sink, success ) );
            } );
            return true;
        }

        public bool New( string projectFile )
        {
            try {
                File.WriteAllText( projectFile, "" );
            }
            catch ( IOException ) {
                return false;
            }
            mCollection.Clear();
            return true;
        }

        public bool Save( string path )
        {
            IEnumerable<string> lines = mCollection.Cast<ProjectNode>()
                .Where( node => node.Entry != null )
                .Select( node => node.id + " " + node.Entry.id + " " + (node.Parent == null ? "" : node.Parent.id) );
            try {
                File.WriteAllLines( path, lines );
            }
            catch ( IOException ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the saved tree with the same ids, all offline. Parents are saved before their
        /// devices, so each line finds its parent.
        /// </summary>
        public bool Open( string projectFile )
        {
            if ( !File.Exists( projectFile ) ) {
                return false;
            }
            string[][] devices = File.ReadAllLines( projectFile ).Select( line => line.Split( ' ' ) ).ToArray();
            if ( devices.Any( device => mKernel.FindEntry( device[1] ) == null ) ) {
                return false;
            }
            mCollection.Clear();
            foreach ( string[] device in devices ) {
                Add( device[2], device[1], device[0] );
            }
            return true;
        }
    }

    /// <summary>
    /// A device node (with its catalogue entry) or a channel node (without). A device's parent is
    /// its channel, a channel's its device. Connecting and disconnecting end on another thread.
    /// </summary>
    public class ProjectNode : Descriptor, IPACTwareProjectNode, IPACTwareProjectNodeInt
    {
        Project mProject;
        NodeList mChilds = new NodeList();
        NodeList mParents = new NodeList();
        Sinks<IPACTwareProjectNodeEvents> mSinks = new Sinks<IPACTwareProjectNodeEvents>();
        PACTwareEnumNodeOnlineState mOnlineState = PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline;

        public ProjectNode( Project project, string id, string tagname, ProjectNode parent, CatalogueEntry entry )
            : base( id )
        {
            mProject = project;
            Tagname = tagname;
            Entry = entry;
            if ( entry != null ) {
                Typ = PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM;
                ObjectPointer = entry.Channels.Length > 0 ? new CommunicationDtm( entry.Channels ) : new Dtm();
            }
            else {
                Typ = PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_Channel;
            }
            if ( parent != null ) {
                mParents.Add( parent );
                parent.mChilds.Add( this );
            }
        }

        public CatalogueEntry Entry { get; }
        public PACTwareEnumProjectNodeTyp Typ { get; }
        public string Tagname { get; }
        public object ObjectPointer { get; }

        public IPACTwareProjectNodeCollection Childs {
            get { return mChilds; }
        }

        public IPACTwareProjectNodeCollection Parents {
            get { return mParents; }
        }

        public ProjectNode Parent {
            get { return (ProjectNode)mParents.Item( 1 ); }
        }

        public NodeList ChildList {
            get { return mChilds; }
        }

        public PACTwareEnumNodeOnlineState OnlineState {
            get { return mOnlineState; }
        }

        public void AddEventSink( IPACTwareProjectNodeEvents sink )
        {
            mSinks.Add( sink );
        }

        public void RemoveEventSink( IPACTwareProjectNodeEvents sink )
        {
            mSinks.Remove( sink );
        }

        public bool Connect()
        {
            if ( !Change( PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline, PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Connecting ) ) {
                return false;
            }
            RaiseOnlineState( PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Connecting );
            Task.Delay( Entry.ConnectTime ).ContinueWith( delay => Connected() );
            return true;
        }

        /// <summary>
        /// A device goes online when it is a root or the device above its channel is online. Else
        /// the kernel reports an error and the device goes back offline.
        /// </summary>
        void Connected()
        {
            bool online = Parent == null || Parent.Parent.OnlineState == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Online;
            PACTwareEnumNodeOnlineState state = online ? PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Online : PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline;
            if ( !Change( PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Connecting, state ) ) {
                return;
            }
            if ( !online ) {
                mProject.Kernel.AddError();
            }
            RaiseOnlineState( state );
            mProject.Raise( sink => sink.OnConnectNode( id, online ) );
        }

        public bool Disconnect()
        {
            if ( Typ != PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ||
                 mOnlineState == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline ) {
                return false;
            }
            Task.Run( () => {
                mOnlineState = PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline;
                RaiseOnlineState( mOnlineState );
                mProject.Raise( sink => sink.OnDisconnectNode( id, true ) );
            } );
            return true;
        }

        /// <summary>
        /// Moves a device from one online state to another. False for a channel, or a device that is
        /// not in the state from.
        /// </summary>
        bool Change( PACTwareEnumNodeOnlineState from, PACTwareEnumNodeOnlineState to )
        {
            lock ( this ) {
                if ( Typ != PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM || mOnlineState != from ) {
                    return false;
                }
                mOnlineState = to;
            }
            return true;
        }

        void RaiseOnlineState( PACTwareEnumNodeOnlineState state )
        {
            mSinks.Raise( sink => sink.OnOnlineState( this, state ) );
        }
    }
}
