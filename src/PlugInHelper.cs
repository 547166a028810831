/*
 * Static helpers that drive a PACTware kernel: they open, create, save and fetch the project and
 * catalogue, add, connect, disconnect and remove DTM nodes, and walk the project tree. Methods
 * that take an ISynchronizeInvoke re-run themselves through Invoke when called off the owning
 * thread, using the delegate types at the bottom, so the kernel call itself runs on that thread.
 * Node actions go to a ProjectActionManager that is created and disposed for each call, so its
 * event sinks stay registered only for that one action. Tree lookups use the 1-based Item indexing
 * of the PACTware collections.
 */
using System;
using PWID;
using System.ComponentModel;
using Jigfdt.Fdt100;
using System.Collections;

namespace Pactware.PlugInHelper
{
    /// <summary>
    /// Holds no state and every member is static, so concurrent callers share nothing here except
    /// the kernel objects they pass in.
    /// </summary>
    public 
    class PlugInHelper
    {
        /// <summary>
        /// Opens projectFile with absolute save mode. When InvokeRequired is true, a blocking
        /// Invoke runs this same method on the invokeComponent's thread, where InvokeRequired is
        /// false. The boxed bool result is then unboxed on return.
        /// </summary>
        public static bool 
        OpenPactwareProject( string projectFile, IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent )
        {
            if ( invokeComponent.InvokeRequired ) {
                return (bool)invokeComponent.Invoke( 
                    new NewOpenProjectDelegate( OpenPactwareProject )
                    , new object[] { projectFile, kernel, invokeComponent } );
            }

            // The kernel must also implement IPACTwareAction; otherwise this cast throws
            // InvalidCastException.
            IPACTwareAction action = (IPACTwareAction)kernel;
            return action.OpenProject( projectFile, PACTwareEnumSaveMode.PACTwareEnumSaveModeAbsolute );
        }


        /// <summary>
        /// Returns the kernel's current project, sent to the invokeComponent's thread in the same
        /// way as OpenPactwareProject.
        /// </summary>
        public static IPACTwareProject 
        GetPactwareProject( IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent )
        {
            if ( invokeComponent.InvokeRequired ) {
                return (IPACTwareProject)invokeComponent.Invoke(
                    new LoadedProjectDelegate( GetPactwareProject )
                    , new object[] { kernel, invokeComponent } );
            }

            return kernel.Project();
        }


        /// <summary>
        /// Same flow as OpenPactwareProject, but asks the kernel for a new project at projectFile;
        /// it reuses NewOpenProjectDelegate because the signatures match.
        /// </summary>
        public static bool 
        CreatePactwareProject( string projectFile, IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent )
        {
            if ( invokeComponent.InvokeRequired ) {
                return (bool)invokeComponent.Invoke( 
                    new NewOpenProjectDelegate( CreatePactwareProject )
                    , new object[] { projectFile, kernel, invokeComponent } );
            }

            IPACTwareAction action = (IPACTwareAction)kernel;
            return action.NewProject( projectFile, PACTwareEnumSaveMode.PACTwareEnumSaveModeAbsolute );
        }


        /// <summary>
        /// Returns the kernel's DTM catalogue, sent to the owning thread like the other
        /// Invoke-aware helpers.
        /// </summary>
        public static IPACTwareCatalogueNodeCollection 
        GetCatalogue( IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent )
        {
            if ( invokeComponent.InvokeRequired ) {
                return (IPACTwareCatalogueNodeCollection)invokeComponent.Invoke(
                    new CatalogueDelegate( GetCatalogue )
                    , new object[] { kernel, invokeComponent } );
            }

            return kernel.Catalogue();
        }


        /// <summary>
        /// Resolves dtmName to a catalogue id, then adds that DTM under parentDTMNode; a null
        /// parent is passed on as an empty parent id. Returns the new node, or null when the name
        /// is unknown or the add did not report success. error is overwritten only when the name is
        /// unknown or the add request was refused.
        /// </summary>
        public static IPACTwareProjectNode 
        AddDTMNode( IPACTwareKernel pactwareKernel, IPACTwareProjectNode parentDTMNode, string dtmName, ref string error )
        {
            // ist kein effiziente Suche, aber bei wenigen Kataloge-Eintraege ausreichend
            IPACTwareProjectNode addedNode = null;
            string dtmCatalogID = GetDTMCatalogID( pactwareKernel, dtmName );
            // GetDTMCatalogID returns an empty string when no catalogue entry matches, so length
            // zero means not found.
            if ( dtmCatalogID.Length > 0 ) {
                error = AddDtmNode( pactwareKernel, dtmCatalogID, parentDTMNode, error, out addedNode );
            }
            else {
                error = String.Format( "DTM with name '{0}' doesn't exist", dtmName );
            }
            return addedNode;
        }

        /// <summary>
        /// The using block removes the ProjectActionManager's event sinks even if the add throws.
        /// error goes in by value and comes back as the return value, which both callers assign to
        /// their ref parameter.
        /// </summary>
        private static string 
        AddDtmNode( IPACTwareKernel pactwareKernel, string dtmCatalogID, IPACTwareProjectNode parentDTMNode, string error, out IPACTwareProjectNode addedNode )
        {
            using ( ProjectActionManager pam = new ProjectActionManager( pactwareKernel ) )
            {
                addedNode = pam.AddDTMNode( parentDTMNode, dtmCatalogID, ref error );
            }
            return error;
        }


        /// <summary>
        /// Same as AddDTMNode, but finds the catalogue entry by ProgId instead of by name.
        /// </summary>
        public static IPACTwareProjectNode 
        AddDTMNodeByProgId( IPACTwareKernel pactwareKernel, IPACTwareProjectNode parentDTMNode, string dtmProgId, ref string error )
        {
            // ist kein effiziente Suche, aber bei wenigen Kataloge-Eintraege ausreichend
            IPACTwareProjectNode addedNode = null;
            string dtmCatalogID = GetDTMCatalogIdByProgId( pactwareKernel, dtmProgId );
            if ( dtmCatalogID.Length > 0 ) {
                error = AddDtmNode( pactwareKernel, dtmCatalogID, parentDTMNode, error, out addedNode );
            }
            else {
                error = String.Format( "DTM with ProgId '{0}' doesn't exist", dtmProgId );
            }
            return addedNode;
        }


        /// <summary>
        /// Starts a connect without waiting. ConnectNode gets doWaitForEvent false, so no node sink
        /// is added, and the result reflects the node's state right after Connect() returns, which
        /// may still be offline or connecting.
        /// </summary>
        public static bool 
        Connect( IPACTwareKernel pactwareKernel, IPACTwareProjectNode dtmNode )
        {
            bool isConnected = false;
            using ( ProjectActionManager pam = new ProjectActionManager( pactwareKernel ) )
            {
                isConnected = pam.ConnectNode( dtmNode, false, null );
            }
            return isConnected;
        }


        /// <summary>
        /// Connects and blocks with no timeout until the node reports an online state other than
        /// Connecting. If no such event arrives, the call does not return.
        /// </summary>
        public static bool 
        ConnectSynchroneously( IPACTwareKernel pactwareKernel, IPACTwareProjectNode dtmNode )
        {
            bool isConnected = false;
            using ( ProjectActionManager pam = new ProjectActionManager( pactwareKernel ) )
            {
                isConnected = pam.ConnectNode( dtmNode, true, null );
            }
            return isConnected;
        }


        /// <summary>
        /// Like ConnectSynchroneously, but the wait is capped at maxWaitTime seconds; ConnectNode
        /// multiplies by 1000, so 5 gives 5000 ms. An error added through the kernel's error
        /// handler during the wait ends it early and makes the result false.
        /// </summary>
        public static bool 
        ConnectAndWaitUntilOnline( IPACTwareKernel pactwareKernel, IPACTwareProjectNode dtmNode, int maxWaitTime )
        {
            bool isConnected = false;
            using ( ProjectActionManager pam = new ProjectActionManager( pactwareKernel ) )
            {
                isConnected = pam.ConnectNode( dtmNode, true, maxWaitTime );
            }
            return isConnected;
        }


        /// <summary>
        /// Removes every top-level DTM tree, deepest nodes first, and disconnects each node that is
        /// not offline before removing it. Returns false as soon as one removal is refused, leaving
        /// the remaining nodes in place. Otherwise it returns true only if the project collection
        /// ends up empty, so a remaining non-DTM root gives false. closeProjectExecuted becomes
        /// true once at least one DTM root is cleared, and stays false for a project with no DTM
        /// roots.
        /// </summary>
        public static bool
        ClearProject( IPACTwareKernel pactwareKernel, IPACTwareProject pactwareProject, out bool closeProjectExecuted )
        {
            closeProjectExecuted = false;
            // First all dtm-nodes are disconnected than the are removed, beginning with the lowest
            IPACTwareProjectNode[] rootNodes = PlugInHelper.GetRootNodes( pactwareProject );
            if ( rootNodes.Length > 0 )
            {
                foreach ( IPACTwareProjectNode rootNode in rootNodes )
                {
                    if ( rootNode != null )
                    {
                        if ( rootNode.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                            if ( rootNode.Parents.Count == 0 ) {
                                // The list holds the root itself as its last element, after all of
                                // its descendants, so children are removed before their parents.
                                // For a DTM root the list is never empty.
                                IPACTwareProjectNode[] childNodes = GetChildDTMNodesLowestFirst( rootNode );
                                if ( childNodes.Length > 0 ) {
                                    foreach ( IPACTwareProjectNode childNode in childNodes ) {
                                        // Disconnect waits with no timeout for the node to change
                                        // state. Its result is not checked, and removal is tried
                                        // either way.
                                        if ( childNode.OnlineState != PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline ) {
                                            // before remove disconnect it
                                            PlugInHelper.Disconnect( pactwareKernel, childNode );
                                        }

                                        // Each removal gets a fresh GUID as its reference id; the
                                        // node id comes from the node's IPACTwareDescriptor view.
                                        if ( !pactwareProject.RemoveProjectNode( ((IPACTwareDescriptor)childNode).id, Guid.NewGuid().ToString() ) ) {
                                            return false;
                                        }
                                    }
                                    closeProjectExecuted = true;
                                }
                            }
                        }
                    }
                }
            }
            // Also reached when there are no roots; the result is then simply whether the
            // collection is empty.
            return pactwareProject.Collection.Count == 0;
        }


        /// <summary>
        /// Disconnects and blocks, with no timeout, until the node reports an online-state change,
        /// then returns whether the node is offline. A node that is not a DTM, or is neither online
        /// nor connecting, is left alone and only its state is checked.
        /// </summary>
        public static bool 
        Disconnect( IPACTwareKernel pactwareKernel, IPACTwareProjectNode dtmNode )
        {
            bool isDisconnected = false;
            using ( ProjectActionManager pam = new ProjectActionManager( pactwareKernel ) )
            {
                isDisconnected = pam.DisconnectNode( dtmNode, true );
            }
            return isDisconnected;
        }


        /// <summary>
        /// Returns the first child of the first channel node that has any. It checks as many
        /// channel nodes as the DTM object reports FDT channels, and takes the project child at
        /// position i as the node for channel i. Returns null for a null or non-DTM node, for one
        /// without children, or when its object exposes no channels.
        /// </summary>
        public static IPACTwareProjectNode 
        GetChildDTMNode( IPACTwareProjectNode dtmNode )
        {
            if ( dtmNode != null && dtmNode.Childs.Count > 0 && dtmNode.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                IFdtChannelCollection fdtChannels = GetFdtChannels( dtmNode );
                if ( fdtChannels != null && fdtChannels.Count > 0 ) {
                    for ( int i = 1; i <= fdtChannels.Count; i++ ) {
                        IPACTwareProjectNode channelNode = dtmNode.Childs.Item( i );
                        if ( channelNode != null && channelNode.Childs.Count > 0 ) {
                            return channelNode.Childs.Item( 1 );
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// channelIndex and dtmIndex are zero-based and converted to 1-based Item positions; for
        /// example, (0, 1) returns the second child of the first channel node.
        /// </summary>
        public static IPACTwareProjectNode
            GetChildDTMNode( IPACTwareProjectNode dtmNode, int channelIndex, int dtmIndex )
        {
            if ( dtmNode != null && dtmNode.Childs.Count > 0 && dtmNode.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                IPACTwareProjectNode channelNode = dtmNode.Childs.Item( channelIndex + 1 );
                if ( channelNode != null && channelNode.Childs.Count > 0 ) {
                    return channelNode.Childs.Item( dtmIndex + 1 );
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the channel node at zero-based channelIndex, so 2 reads Item(3). Returns null
        /// for a null, non-DTM or childless node.
        /// </summary>
        public static IPACTwareProjectNode 
        GetChannelNode( IPACTwareProjectNode commDtmNode, int channelIndex )
        {
            if ( commDtmNode != null && commDtmNode.Childs.Count > 0 && commDtmNode.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                IPACTwareProjectNode channelNode = commDtmNode.Childs.Item( channelIndex + 1 );
                if ( channelNode != null ) {
                    return channelNode;
                }
            }
            return null;
        }


        /// <summary>
        /// Finds a channel by tag name, but accepts only one that already has a child device.
        /// </summary>
        public static IPACTwareProjectNode
        GetChannelNodeWithChild( IPACTwareProjectNode commDtmNode, string channelName )
        {
            return GetChannelNode( commDtmNode, channelName, true );
        }


        public static IPACTwareProjectNode
        GetChannelNode( IPACTwareProjectNode commDtmNode, string channelName )
        {
            return GetChannelNode( commDtmNode, channelName, false );
        }


        /// <summary>
        /// Tag names are compared ignoring case, and the first acceptable match wins. With
        /// checkNodeHaveAChild set, a matching channel without children is skipped and the search
        /// continues, so a later channel with the same name can be returned.
        /// </summary>
        private static IPACTwareProjectNode
        GetChannelNode( IPACTwareProjectNode commDtmNode, string channelName, bool checkNodeHaveAChild )
        {
            if ( commDtmNode != null && commDtmNode.Childs.Count > 0 && commDtmNode.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                for ( int i = 1; i <= commDtmNode.Childs.Count; i++ ) {
                    IPACTwareProjectNode channelNode = commDtmNode.Childs.Item( i );
                    if ( String.Compare( channelNode.Tagname, channelName, true ) == 0 ) {
                        if ( checkNodeHaveAChild ) {
                            if ( channelNode.Childs.Count > 0 ) {
                                return channelNode;
                            }
                        }
                        else {
                            return channelNode;
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the DTM's FDT channel collection, or null when the node's object is not an IDtm
        /// or does not also implement IDtmChannel. dtmNode is dereferenced directly, so it must not
        /// be null.
        /// </summary>
        public static IFdtChannelCollection 
        GetFdtChannels( IPACTwareProjectNode dtmNode )
        {
            IDtm dtm = dtmNode.ObjectPointer as IDtm;
            if ( dtm != null ) {
                IDtmChannel dtmChannel = dtm as IDtmChannel;
                if ( dtmChannel != null ) {
                    return dtmChannel.GetChannels();
                }
            }
            return null;
        }


        /// <summary>
        /// Scans linearly for the first catalogue entry whose Name equals dtmName, compared
        /// case-sensitively. Returns that entry's descriptor id, or an empty string when none
        /// matches, which the callers treat as not found.
        /// </summary>
        public static string 
        GetDTMCatalogID( IPACTwareKernel pactwareKernel, string dtmName )
        {
            // ist kein effiziente Suche, aber bei wenigen Kataloge-Eintraege ausreichend
            IPACTwareCatalogueNodeCollection catalog = pactwareKernel.Catalogue();
            for ( int i = 1; i <= catalog.Count; i++ ) {
                IPACTwareCatalogueNode catalogeEntry = catalog.Item( i );
                if ( catalogeEntry != null && String.Compare( dtmName, catalogeEntry.Name ) == 0 ) {
                    IPACTwareDescriptor catalogeDescriptor = catalogeEntry as IPACTwareDescriptor;
                    if ( catalogeDescriptor != null ) {
                        return catalogeDescriptor.id;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Same scan, keyed on ProgId; entries that don't implement IPACTwareCatalogueNodeInfo are
        /// skipped.
        /// </summary>
        public static string 
        GetDTMCatalogIdByProgId( IPACTwareKernel pactwareKernel, string dtmProgId )
        {
            // ist kein effiziente Suche, aber bei wenigen Kataloge-Eintraege ausreichend
            IPACTwareCatalogueNodeCollection catalog = pactwareKernel.Catalogue();
            for ( int i = 1; i <= catalog.Count; i++ ) {
                IPACTwareCatalogueNodeInfo catalogeEntry = catalog.Item( i ) as IPACTwareCatalogueNodeInfo;
                if ( catalogeEntry != null && String.Compare( dtmProgId, catalogeEntry.ProgId ) == 0 ) {
                    IPACTwareDescriptor catalogeDescriptor = catalogeEntry as IPACTwareDescriptor;
                    if ( catalogeDescriptor != null ) {
                        return catalogeDescriptor.id;
                    }
                }
            }
            return "";
        }


        /// <summary>
        /// Returns all master nodes of the project (a node that has no parent)
        /// </summary>
        public static IPACTwareProjectNode[] 
        GetRootNodes( IPACTwareProject pactwareProject )
        {
            // A null or empty project yields an empty array rather than null, so callers can
            // iterate without a check.
            if ( pactwareProject != null && pactwareProject.Collection.Count > 0 ) {
                System.Collections.ArrayList rootList = new System.Collections.ArrayList();
                for ( int i = 1; i <= pactwareProject.Collection.Count; i++ ) {
                    IPACTwareProjectNode node = pactwareProject.Collection.Item( i );
                    if ( node != null && node.Parents.Count == 0 ) {
                        rootList.Add( node );
                    }
                }
                // ToArray with the element type builds a typed array; plain ToArray would return
                // object[], and this cast would then fail.
                return (IPACTwareProjectNode[])rootList.ToArray( typeof( IPACTwareProjectNode ) );
            }
            return new IPACTwareProjectNode[] { };
        }


        /// <summary>
        /// return all connected node sorted by the level. The lowest level first, but the master-node is always last
        /// </summary>
        /// <param name="dtmNode"></param>
        private static IPACTwareProjectNode[] 
        GetChildDTMNodesLowestFirst( IPACTwareProjectNode dtmNode )
        {
            // Non-DTM nodes yield an empty array.
            if ( dtmNode.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                System.Collections.Hashtable list = new Hashtable();
                // Traversal starts at level 1, so the root's key becomes 0001.
                GetChildNodesLowestFirst( dtmNode, list, 1 );

                if ( list.Count > 0 ) {
                    System.Collections.ArrayList sortKeys = new System.Collections.ArrayList( list.Keys );
                    // A child's key begins with its parent's key, so it sorts after it. The root's
                    // key is zero-padded to 4 digits, so "0001" sorts before all others.
                    sortKeys.Sort();
                    IPACTwareProjectNode[] nodeList = new IPACTwareProjectNode[sortKeys.Count];
                    // Walks the sorted keys backwards, so the largest key lands first and 0001,
                    // the root, lands last. For example, keys 0001, 10201 and 10301 give the nodes
                    // in order 10301, 10201, 0001. A node's descendants have its key as a prefix
                    // and sort after it, so they come out before it.
                    for ( int i = sortKeys.Count - 1; i >= 0; i-- ) {
                        string key = (string)sortKeys[i];
                        nodeList[sortKeys.Count - i - 1] = (IPACTwareProjectNode)list[key];
                    }
                    return nodeList;
                }
            }
            return new IPACTwareProjectNode[] { };
        }


        /// <summary>
        /// A device node stores itself under its level key, and its i-th channel gets level*100+i.
        /// A channel's i-th child gets (level+1)*100+i. For example, root 1 leads to channels 101
        /// and 102, whose first children get 10201 and 10301.
        /// </summary>
        private static void
        GetChildNodesLowestFirst( IPACTwareProjectNode node, System.Collections.Hashtable nodeList, long level )
        {
            // Channel nodes are passed through but not collected: their children get keys built
            // from the channel's level plus one, and the method returns before the device loop
            // below.
            if ( node.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_Channel ) {
                for ( int i = 1; i <= node.Childs.Count; i++ ) {
                    IPACTwareProjectNode childNode = node.Childs.Item( i );
                    if ( childNode != null ) {
                        GetChildNodesLowestFirst( childNode, nodeList, (level + 1) * 100 + i );
                    }
                }
                return;
            }
            else {
                // Keys are strings, so they are ordered as text. The numbering stays unique while
                // each node has at most 99 children; beyond that, two nodes can get the same key,
                // and Hashtable.Add throws ArgumentException.
                nodeList.Add( level.ToString().PadLeft(4, '0'), node );
            }

            IPACTwareProjectNodeCollection childNodes = node.Childs;
            if ( childNodes.Count > 0 ) {
                for ( int i = 1; i <= childNodes.Count; i++ ) {
                    IPACTwareProjectNode childNode = childNodes.Item( i );
                    if ( childNode != null ) {
                        // A device's children are normally channels, which get level*100+i here
                        // and pass the numbering on.
                        GetChildNodesLowestFirst( childNode, nodeList, level * 100 + i );
                    }
                }
            }
        }


        /// <summary>
        /// Saves the project to path through IPACTwareAction, sent to the invokeComponent's thread
        /// when needed.
        /// </summary>
        public static bool 
        SaveProject( string path, IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent )
        {
            if ( invokeComponent.InvokeRequired ) {
                return (bool)invokeComponent.Invoke(
                    new SaveProjectDelegate( SaveProject )
                    , new object[] { path, kernel, invokeComponent } );
            }
            
            IPACTwareAction action = (IPACTwareAction)kernel;
            return action.SaveProject( path );
        }


        /// <summary>
        /// Returns the UiTypInfo of the first menu item whose UiTyp matches, or an empty string
        /// when none does.
        /// </summary>
        public static string 
        GetMenuItemUITypInfo( IPACTwareMenu menu, PACTwareEnumUserinterfaceType userInterfaceType )
        {
            IPACTwareMenuItem menuItem = GetPactwareMenuItem( menu, userInterfaceType );
            if ( menuItem == null ) {
                return "";
            }
            return menuItem.UiTypInfo;
        }


        private static IPACTwareMenuItem 
        GetPactwareMenuItem( IPACTwareMenu menu, PACTwareEnumUserinterfaceType userInterfaceType )
        {
            for ( int i = 1; i <= menu.Count; i++ ) {
                IPACTwareMenuItem menuItem = menu.Item( i );
                if ( menuItem != null && menuItem.UiTyp == userInterfaceType ) {
                    return menuItem;
                }
            }
            return null;
        }


        /// <summary>
        /// Adds a catalogue entry as a new node with a null parent and an empty second argument,
        /// and tags the request with a fresh GUID. Returns whether the project accepted the
        /// request; it does not wait for a completion event.
        /// </summary>
        public static bool
        AddNode( IPACTwareProject pactwareProject, string catalogid, ISynchronizeInvoke invokeComponent )
        {
            if ( invokeComponent.InvokeRequired ) {
                return (bool)invokeComponent.Invoke(
                    new AddRemoveProjectNodeDelegate( AddNode )
                    , new object[] { pactwareProject, catalogid, invokeComponent } );
            }

            return pactwareProject.AddProjectNode( null, "", catalogid, Guid.NewGuid().ToString() );
        }


        /// <summary>
        /// Removes the node with childNodeId, sent to the owning thread like AddNode; the request
        /// gets a fresh GUID as its reference id.
        /// </summary>
        public static bool
        RemoveNode( IPACTwareProject pactwareProject, string childNodeId, ISynchronizeInvoke invokeComponent )
        {
            if ( invokeComponent.InvokeRequired ) {
                return (bool)invokeComponent.Invoke(
                    new AddRemoveProjectNodeDelegate( RemoveNode )
                    , new object[] { pactwareProject, childNodeId, invokeComponent } );
            }

            return pactwareProject.RemoveProjectNode( childNodeId, Guid.NewGuid().ToString() );
        }
    }

    /// <summary>
    /// Delegate types for the Invoke round-trips above; each must match the signature of the method
    /// it wraps. AddRemoveProjectNodeDelegate's string parameter carries a catalogue id for AddNode
    /// and a node id for RemoveNode.
    /// </summary>
    public delegate bool NewOpenProjectDelegate( string projectFile, IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent );
    public delegate bool SaveProjectDelegate( string projectFile, IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent );
    public delegate IPACTwareProject LoadedProjectDelegate( IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent );
    public delegate IPACTwareCatalogueNodeCollection CatalogueDelegate( IPACTwareKernel kernel, ISynchronizeInvoke invokeComponent );
    public delegate bool AddRemoveProjectNodeDelegate( IPACTwareProject pactwareProject, string childNodeId, ISynchronizeInvoke invokeComponent );
}
