/*
 * Runs one PACTware project action at a time (add, connect, disconnect, download, upload) and
 * turns its asynchronous completion events into a return value. The constructor registers the
 * instance as a project event sink. Each action method resets the shared fields
 * mCurrentProjectAction, mProjectActionSucceeded and mActionNode, starts the action, and in the
 * blocking variants waits on mAREvent. Event callbacks from PACTware record success for the node
 * in mActionNode through Check and set mAREvent to release the waiting caller. Dispose removes the
 * sinks and closes the wait handle; PlugInHelper calls it through using blocks.
 */
using System;
using PWID;
using System.Threading;
using System.Drawing;

namespace Pactware.PlugInHelper
{
    /// <summary>
    /// Records which action is running; OnOnlineState reads it to decide which online states end
    /// the wait.
    /// </summary>
    public enum ProjectAction { AddNode, ConnectNode, DisconnectNode, DownloadNode, UploadNode, NoAction };

    /// <summary>
    /// Acts as its own sink for project, node and error-handler events, and describes itself as a
    /// plugin through IPACTwareDescriptor. All actions share the same fields, so actions on one
    /// instance overwrite each other's state and must run one at a time.
    /// </summary>
    public class ProjectActionManager : IPACTwareDescriptor, IPACTwareProjectEvents3, IPACTwareProjectNodeEvents, IPACTwareErrorhandlerEvents, IDisposable
    {
        #region Construction/Destruction

        /// <summary>
        /// Takes the kernel's current project and subscribes through IPACTwareProject3, so that
        /// project must implement it. The GUID becomes this sink's descriptor id, and the wait
        /// event starts unsignaled.
        /// </summary>
        public ProjectActionManager( IPACTwareKernel pactwareKernel )
        {
            mPactwareKernel = pactwareKernel;
            mPactwareProject = pactwareKernel.Project();
            
            mUUID = Guid.NewGuid().ToString();
            mAREvent = new AutoResetEvent( false );

            ((IPACTwareProject3)mPactwareProject).AddEventSink3( this );
        }

        #endregion

        #region Properties

        ProjectAction mCurrentProjectAction = ProjectAction.NoAction;
        /// <summary>
        /// Auto-reset: each Set releases one WaitOne and then returns to unsignaled. A Set left
        /// over from an earlier action would release the next wait, which is why the blocking
        /// action methods call Reset first.
        /// </summary>
        AutoResetEvent mAREvent = null;
        string mUUID = "";
        /// <summary>
        /// The node the current action targets; Check and OnOnlineState ignore events for any other
        /// node.
        /// </summary>
        IPACTwareProjectNode mActionNode = null;
        IPACTwareProject mPactwareProject = null;
        bool mProjectActionSucceeded = false;

        IPACTwareKernel mPactwareKernel = null;

        /// <summary>
        /// Set by the error handler's OnAdd while its sink is registered; ConnectNode returns false
        /// when it is set.
        /// </summary>
        bool mIsErrorOnConnectNode = false;

        #endregion

        #region IPACTwareProjectEvents3

        /// <summary>
        /// The validation callbacks accept every add, disconnect and remove request.
        /// </summary>
        bool IPACTwareProjectEvents3.AddProjectNodeValid( string refid, string parentid, string catalogueid )
        {
            return true;
        }

        bool IPACTwareProjectEvents3.DisconnectNodeValid( string id )
        {
            return true;
        }

        /// <summary>
        /// refid is not compared with any request, so any DTM node added while this sink is
        /// subscribed becomes mActionNode. It is recorded as a success when success is true.
        /// </summary>
        void IPACTwareProjectEvents3.OnAddProjectNode( string refid, string id, bool success )
        {
            // gets only the dtm-node, not its children
            IPACTwareProjectNode actionNodeTmp = GetProjectNode( id );
            if ( actionNodeTmp != null && actionNodeTmp.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                mActionNode = actionNodeTmp;
                Check( id, success );
            }
        }

        void IPACTwareProjectEvents3.OnChanged( bool changed )
        { }

        void IPACTwareProjectEvents3.OnConnectNode( string id, bool success )
        {
            Check( id, success );
        }

        void IPACTwareProjectEvents3.OnDisconnectNode( string id, bool success )
        {
            Check( id, success );
        }

        /// <summary>
        /// Records success only for mActionNode's id, but sets the event for any download, which
        /// releases DownloadNodeSynchronously.
        /// </summary>
        void IPACTwareProjectEvents3.OnDownloadNode( string id, bool success )
        {
            Check( id, success );
            mAREvent.Set();
        }

        void IPACTwareProjectEvents3.OnMoveProjectNode( string id, string newparentid, string oldparentid, bool success )
        { }

        void IPACTwareProjectEvents3.OnProjectNameChanged( string name )
        { }

        void IPACTwareProjectEvents3.OnRemoveProjectNode( string refid, string id, bool success )
        {}

        void IPACTwareProjectEvents3.OnSaveProjectNode( string id, bool success )
        { }

        /// <summary>
        /// Same as OnDownloadNode, but for UploadNodeSynchronously.
        /// </summary>
        void IPACTwareProjectEvents3.OnUploadNode( string id, bool success )
        {
            Check( id, success );
            mAREvent.Set();
        }

        bool IPACTwareProjectEvents3.RemoveProjectNodeValid( string refid, string id )
        {
            return true;
        }

        #endregion

        #region IPACTwareProjectNodeEvents

        void IPACTwareProjectNodeEvents.OnCaption( IPACTwareDescriptor descriptor, string caption )
        { }

        void IPACTwareProjectNodeEvents.OnChangeState( IPACTwareDescriptor descriptor, PACTwareEnumNodeChangeState state )
        { }

        void IPACTwareProjectNodeEvents.OnIcon( IPACTwareDescriptor descriptor, Icon icon )
        {}

        /// <summary>
        /// Fires only while ConnectNode or DisconnectNode has added this sink to the node. It acts
        /// only when the descriptor is the action node and that node is a DTM.
        /// </summary>
        void IPACTwareProjectNodeEvents.OnOnlineState( IPACTwareDescriptor descriptor, PACTwareEnumNodeOnlineState state )
        {
            bool isErrorOnConnectNode = false;
            if ( mActionNode != null &&
                ((IPACTwareDescriptor)mActionNode).id.Equals(descriptor.id) &&
                ((IPACTwareProjectNode)descriptor).Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {

                if (mCurrentProjectAction == ProjectAction.ConnectNode) {
                    // Connecting is an intermediate state, so the caller keeps waiting.
                    if (state == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Connecting) {}
                    else if (state == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Online) {
                        mProjectActionSucceeded &= mProjectActionSucceeded; // Online Node also when id is connected but doesn't exist
                        mAREvent.Set();
                    }
                    else { // error or offline
                        // Any state other than connecting or online ends the connect wait;
                        // ConnectNode then reads the node's own state for its result.
                        mProjectActionSucceeded &= isErrorOnConnectNode;
                        mAREvent.Set();
                    }

                }
                else if (mCurrentProjectAction == ProjectAction.DisconnectNode) {
                    // For a disconnect, offline ends the wait. Any other reported state also ends
                    // it, and DisconnectNode then returns false unless the node is offline.
                    if (state == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline) {
                        mProjectActionSucceeded &= mProjectActionSucceeded;
                        mAREvent.Set();
                    }
                    else { // isConnected or error
                        mProjectActionSucceeded &= isErrorOnConnectNode;
                        mAREvent.Set();
                    }
                }
            }
        }

        void IPACTwareProjectNodeEvents.OnVisible( IPACTwareDescriptor descriptor, bool visible )
        {}

        #endregion

        #region member functions

        /// <summary>
        /// Marks the action as succeeded when a success event names mActionNode's id. The
        /// comparison is case-sensitive, unlike GetProjectNode. Nothing here sets the flag back to
        /// false; the action methods do that before starting.
        /// </summary>
        private void Check( string id, bool success )
        {
            if ( mActionNode != null ) {
                string actionNodeId = ((IPACTwareDescriptor)mActionNode).id;
                if ( id.Equals( actionNodeId ) && ( success == true ) ) {
                    mProjectActionSucceeded = true;
                }
            }
        }

        /// <summary>
        /// Searches the project's 1-based collection linearly by descriptor id, ignoring case;
        /// returns null when no node matches.
        /// </summary>
        private IPACTwareProjectNode GetProjectNode( string id )
        {
            for ( int j = 1; j <= mPactwareProject.Collection.Count; j++ ) {
                IPACTwareProjectNode node = mPactwareProject.Collection.Item( j );
                if ( node != null ) {
                    string nodeId = ((IPACTwareDescriptor)node).id;
                    if ( String.Compare( id, nodeId, true ) == 0 ) {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Does not wait on mAREvent. The added node is returned only if OnAddProjectNode has
        /// already reported success by the time AddProjectNode returns; otherwise the result is
        /// null and error is untouched. error is set only when the request itself is refused.
        /// </summary>
        public IPACTwareProjectNode AddDTMNode( IPACTwareProjectNode parentDTMNode, string dtmCatalogID, ref string error )
        {
            mCurrentProjectAction = ProjectAction.AddNode;
            mProjectActionSucceeded = false;
            mActionNode = null;
            string newProjectNodeID = Guid.NewGuid().ToString();
            string parentDTMNodeID = "";
            if ( parentDTMNode != null ) {
                parentDTMNodeID = ((IPACTwareDescriptor)(parentDTMNode)).id;
            }
            
            if ( mPactwareProject.AddProjectNode( parentDTMNodeID, "", dtmCatalogID, newProjectNodeID ) ) {
                if ( mProjectActionSucceeded ) {
                    return mActionNode;
                }
            }
            else {
                error = "AddProjectNode(...) couldn't be started";
            }
            return null;
        }

        /// <summary>
        /// Acts only on a DTM node that is offline; otherwise it just reports the current state.
        /// The result comes from the node's OnlineState after the wait plus the error flag, not
        /// from mProjectActionSucceeded. maxWaitTime is in seconds; 10 gives a 10000 ms wait, after
        /// which the method goes on regardless.
        /// </summary>
        public bool ConnectNode( IPACTwareProjectNode node, bool doWaitForEvent, int? maxWaitTime )
        {
            mCurrentProjectAction = ProjectAction.ConnectNode;
            mProjectActionSucceeded = false;
            mActionNode = node;
            mIsErrorOnConnectNode = false;
            mAREvent.Reset();

            if ( node.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                if ( node.OnlineState == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline ) { // chek if it is in state offline
                    if ( doWaitForEvent ) {
                        // Without this sink OnOnlineState never fires, so nothing would release
                        // the wait below.
                        mActionNode.AddEventSink( this );
                    }
                    if ( maxWaitTime.HasValue ) {
                        // Errors are listened to only for a bounded wait; the unregister below
                        // runs either way.
                        this.RegisterPactwareErrorEvents();
                    }

                    IPACTwareProjectNodeInt projectNodeInt = node as IPACTwareProjectNodeInt;
                    if ( projectNodeInt != null ) {
                        if ( projectNodeInt.Connect() ) {      // maybe the online-command will send a failed-return (got no event)
                            if ( doWaitForEvent ) {
                                if ( maxWaitTime.HasValue ) {
                                    mAREvent.WaitOne( maxWaitTime.Value * 1000 );
                                }
                                else {
                                    mAREvent.WaitOne();
                                }
                            }
                        }
                    }
                    if ( doWaitForEvent ) {
                        mActionNode.RemoveEventSink( this );
                    }
                    this.UnregisterPactwareErrorEvents();
                }
            }

            // True only when the node is online and no error was added during the connect.
            return ((node.OnlineState == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Online) && !mIsErrorOnConnectNode);
        }

        /// <summary>
        /// Acts only on a DTM that is online or connecting. With doWaitForEvent set, it waits with
        /// no timeout for the node's next online-state event. Returns whether the node is offline
        /// afterwards.
        /// </summary>
        public bool DisconnectNode( IPACTwareProjectNode node, bool doWaitForEvent )
        {
            mCurrentProjectAction = ProjectAction.DisconnectNode;
            mProjectActionSucceeded = false;
            mAREvent.Reset();
            mActionNode = node;
            if ( node.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM ) {
                if ( node.OnlineState == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Online ||
                     node.OnlineState == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Connecting ) {

                    if ( doWaitForEvent ) {
                        mActionNode.AddEventSink( this );
                    }

                    IPACTwareProjectNodeInt projectNodeInt = node as IPACTwareProjectNodeInt;
                    if ( projectNodeInt != null ) {
                        if ( projectNodeInt.Disconnect() ) {
                            if ( doWaitForEvent ) {
                                mAREvent.WaitOne();
                            }
                        }
                    }

                    if ( doWaitForEvent ) {
                        mActionNode.RemoveEventSink( this );
                    }
                }
            }
            return (node.OnlineState == PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline);
        }

        /// <summary>
        /// Starts a download without waiting and returns whether PACTware accepted it. For a
        /// non-DTM node, &amp;&amp; short-circuits, so no request is made and the result is false.
        /// </summary>
        public bool DownloadNode( IPACTwareProjectNode node )
        {
            mCurrentProjectAction = ProjectAction.DownloadNode;
            mActionNode = node;

            return ((node.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM) &&
                    (mPactwareProject.DownloadNode( ((IPACTwareDescriptor)node).id, false ) == true));
        }

        /// <summary>
        /// Clears the flag and the event before starting, so only this download's completion
        /// counts. Blocks with no timeout until OnDownloadNode fires, then returns the success that
        /// Check recorded.
        /// </summary>
        public bool DownloadNodeSynchronously( IPACTwareProjectNode projectNode )
        {
            mProjectActionSucceeded = false;
            mAREvent.Reset();
            if ( this.DownloadNode( projectNode ) ) {
                mAREvent.WaitOne();
                return mProjectActionSucceeded;
            }
            return false;
        }

        public bool UploadNode( IPACTwareProjectNode node )
        {
            mCurrentProjectAction = ProjectAction.UploadNode;
            mActionNode = node;

            return ((node.Typ == PACTwareEnumProjectNodeTyp.PACTwareEnumProjectNodeTyp_DTM) &&
                         (mPactwareProject.UploadNode( ((IPACTwareDescriptor)node).id, false ) == true));
        }

        /// <summary>
        /// Upload counterpart of DownloadNodeSynchronously.
        /// </summary>
        public bool UploadNodeSynchronously( IPACTwareProjectNode projectNode )
        {
            mProjectActionSucceeded = false;
            mAREvent.Reset();
            if ( this.UploadNode( projectNode ) ) {
                mAREvent.WaitOne();
                return mProjectActionSucceeded;
            }
            return false;
        }

        /// <summary>
        /// The kernel must implement IPACTwareErrorHandler for this cast and the one in
        /// RegisterPactwareErrorEvents.
        /// </summary>
        private void UnregisterPactwareErrorEvents()
        {
            if ( mPactwareKernel != null ) {
                ((IPACTwareErrorHandler)mPactwareKernel).RemoveEventSink( this );
            }
        }

        private void RegisterPactwareErrorEvents()
        {
            if ( mPactwareKernel != null ) {
                ((IPACTwareErrorHandler)mPactwareKernel).AddEventSink( this );
            }
        }

        #endregion

        #region IDisposable Member

        /// <summary>
        /// Unregisters all sinks: the project sink from the constructor, the node sink of the last
        /// action node, and the error-handler sink. Then closes the wait handle.
        /// </summary>
        void IDisposable.Dispose()
        {
            if ( mPactwareProject != null ) {
                ((IPACTwareProject3)mPactwareProject).RemoveEventSink3( this );
            }
            if ( mActionNode != null ) {
                mActionNode.RemoveEventSink( this );
            }
            this.UnregisterPactwareErrorEvents();
            // After Close the wait handle is disposed, so the instance cannot run another blocking
            // action.
            mAREvent.Close();
        }

        #endregion

        #region IPACTwareDescriptor Member

        /// <summary>
        /// A per-instance GUID, so each manager is a distinct sink.
        /// </summary>
        string IPACTwareDescriptor.id {
            get { return mUUID; }
        }

        PACTwareEnumObjectTyp IPACTwareDescriptor.typ {
            get { return PACTwareEnumObjectTyp.PACTwareEnumObjectTyp_Plugin; }
        }

        string IPACTwareDescriptor.version {
            get { return "1.0"; }
        }

        #endregion

        #region IPACTwareErrorhandlerEvents Member

        void IPACTwareErrorhandlerEvents.OnAcknowledge()
        {
        }

        /// <summary>
        /// Any error added while the sink is registered, not only one about the action node, marks
        /// the connect as failed and releases the wait.
        /// </summary>
        void IPACTwareErrorhandlerEvents.OnAdd( string id )
        {
            mIsErrorOnConnectNode = true;
            mAREvent.Set(); // give back the execution if online is failed
        }

        void IPACTwareErrorhandlerEvents.OnClear()
        {
        }

        #endregion

    }
}
