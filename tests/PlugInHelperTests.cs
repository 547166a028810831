using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Frame;
using Pactware.PlugInHelper;
using PWID;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls the library from the test's own thread with the stand-in frame: a gateway with the
    /// channels "Bus" and "BUS", a field device, and a field device whose connect takes 3 seconds.
    /// </summary>
    public class PlugInHelperTests
    {
        const PACTwareEnumNodeOnlineState Offline = PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Offline;
        const PACTwareEnumUserinterfaceType Parameter = PACTwareEnumUserinterfaceType.PACTwareEnumUserinterfaceType_Parameter;
        const PACTwareEnumUserinterfaceType Diagnosis = PACTwareEnumUserinterfaceType.PACTwareEnumUserinterfaceType_Diagnosis;

        /// <summary>
        /// Held in a field so tests can compare with its generated id and reuse it in a second
        /// kernel; field initializers run before the constructor, which puts it in the catalogue.
        /// </summary>
        CatalogueEntry mSensor = new CatalogueEntry( "Sensor", "Test.Sensor", 20 );
        Kernel mKernel;
        IPACTwareProject mProject;
        UiThread mUi = new UiThread();
        /// <summary>
        /// A new temporary folder for each test instance, so tests running in parallel never share
        /// a project file.
        /// </summary>
        string mFile = Path.Combine( Directory.CreateTempSubdirectory().FullName, "test.project" );
        string mError = "";

        public PlugInHelperTests()
        {
            // "Bus" and "BUS" differ only in case, to show that channel names are matched without
            // regard to case; Slow's 3000 ms connect time outlasts the waits in the timing tests.
            mKernel = new Kernel( new CatalogueEntry( "Gateway", "Test.Gateway", 20, "Bus", "BUS" ), mSensor,
                new CatalogueEntry( "Slow", "Test.Slow", 3000 ) );
            mProject = mKernel.Project();
        }

        IPACTwareProjectNode Add( IPACTwareProjectNode parent, string name )
        {
            return PlugInHelper.AddDTMNode( mKernel, parent, name, ref mError );
        }

        static string Id( IPACTwareProjectNode node )
        {
            return ((IPACTwareDescriptor)node).id;
        }

        // One test a job.

        [Fact]
        public void CreatePactwareProjectStartsAnEmptyProjectFile()
        {
            // A device is added first, so the count of 0 shows that creating the project emptied
            // it.
            Add( null, "Sensor" );
            Assert.True( PlugInHelper.CreatePactwareProject( mFile, mKernel, mUi ) );
            Assert.True( File.Exists( mFile ) );
            Assert.Equal( 0, mProject.Collection.Count );
        }

        [Fact]
        public void OpenPactwareProjectBringsBackTheSavedTree()
        {
            // The sensor hangs under the gateway's channel Bus, so the saved file has two device
            // lines and the gateway is the only root.
            string sensorId = Id( Add( Add( null, "Gateway" ), "Sensor" ) );
            PlugInHelper.SaveProject( mFile, mKernel, mUi );
            // Creating a project at another path empties the project without overwriting the saved
            // file, so the open below has to rebuild the tree from that file.
            PlugInHelper.CreatePactwareProject( mFile + ".new", mKernel, mUi );

            Assert.True( PlugInHelper.OpenPactwareProject( mFile, mKernel, mUi ) );
            IPACTwareProjectNode root = Assert.Single( PlugInHelper.GetRootNodes( mProject ) );
            // Finding the sensor's old id shows that the ids are kept when the project is
            // reopened, not newly made.
            Assert.Equal( sensorId, Id( PlugInHelper.GetChildDTMNode( root ) ) );
        }

        [Fact]
        public void SaveProjectWritesTheProjectFile()
        {
            Add( null, "Sensor" );
            Assert.True( PlugInHelper.SaveProject( mFile, mKernel, mUi ) );
            Assert.True( File.Exists( mFile ) );
        }

        [Fact]
        public void GetPactwareProjectAndGetCatalogueReadTheKernel()
        {
            Assert.Same( mProject, PlugInHelper.GetPactwareProject( mKernel, mUi ) );
            // Item is 1-based, so 2 is the second catalogue entry, Sensor.
            Assert.Equal( "Sensor", PlugInHelper.GetCatalogue( mKernel, mUi ).Item( 2 ).Name );
        }

        [Fact]
        public void CatalogueIdsAreFoundByNameAndByProgId()
        {
            Assert.Equal( mSensor.id, PlugInHelper.GetDTMCatalogID( mKernel, "Sensor" ) );
            Assert.Equal( mSensor.id, PlugInHelper.GetDTMCatalogIdByProgId( mKernel, "Test.Sensor" ) );
        }

        [Fact]
        public void DevicesAreAddedUnderTheirParentByNameAndByProgId()
        {
            IPACTwareProjectNode gateway = Add( null, "Gateway" );
            IPACTwareProjectNode byName = Add( gateway, "Sensor" );
            IPACTwareProjectNode byProgId = PlugInHelper.AddDTMNodeByProgId( mKernel, gateway, "Test.Sensor", ref mError );

            Assert.Equal( "Sensor", byProgId.Tagname );
            // Both devices share the gateway's first channel as their parent, whether they were
            // added by name or by ProgId.
            Assert.Same( gateway.Childs.Item( 1 ), byName.Parents.Item( 1 ) );
            Assert.Same( gateway.Childs.Item( 1 ), byProgId.Parents.Item( 1 ) );
        }

        [Fact]
        public void AddNodeAndRemoveNodeAddAndRemoveARoot()
        {
            Assert.True( PlugInHelper.AddNode( mProject, mSensor.id, mUi ) );
            IPACTwareProjectNode root = Assert.Single( PlugInHelper.GetRootNodes( mProject ) );
            Assert.Equal( "Sensor", root.Tagname );
            Assert.True( PlugInHelper.RemoveNode( mProject, Id( root ), mUi ) );
            // A sensor has no channels, so removing the single root leaves no nodes at all.
            Assert.Equal( 0, mProject.Collection.Count );
        }

        [Fact]
        public void ConnectingWaitsUntilOnlineOrOnlyStarts()
        {
            IPACTwareProjectNode gateway = Add( null, "Gateway" );
            IPACTwareProjectNode sensor = Add( gateway, "Sensor" );
            IPACTwareProjectNode other = Add( gateway, "Slow" );

            // The gateway goes first, because a device goes online only when the device above its
            // channel is online.
            Assert.True( PlugInHelper.ConnectSynchroneously( mKernel, gateway ) );
            // The limit is in seconds, as the one-second timing test below shows; the sensor
            // connects in 20 ms.
            Assert.True( PlugInHelper.ConnectAndWaitUntilOnline( mKernel, sensor, 5 ) );
            // Connect only starts the connection; with Slow's 3 s connect time its result here is
            // false and the node is still Connecting.
            Assert.False( PlugInHelper.Connect( mKernel, other ) );
            Assert.Equal( PACTwareEnumNodeOnlineState.PACTwareEnumNodeOnlineState_Connecting, other.OnlineState );
        }

        [Fact]
        public void DisconnectTakesADeviceOffline()
        {
            IPACTwareProjectNode gateway = Add( null, "Gateway" );
            PlugInHelper.ConnectSynchroneously( mKernel, gateway );
            Assert.True( PlugInHelper.Disconnect( mKernel, gateway ) );
            Assert.Equal( Offline, gateway.OnlineState );
        }

        [Fact]
        public void ClearProjectDisconnectsAndRemovesTheLowestDevicesFirst()
        {
            IPACTwareProjectNode gateway = Add( null, "Gateway" );
            IPACTwareProjectNode sensor = Add( gateway, "Sensor" );
            // A second gateway under the first, with a sensor of its own, makes a three-level
            // tree; these two stay offline.
            Add( Add( gateway, "Gateway" ), "Sensor" );
            PlugInHelper.ConnectSynchroneously( mKernel, gateway );
            PlugInHelper.ConnectSynchroneously( mKernel, sensor );

            Assert.True( PlugInHelper.ClearProject( mKernel, mProject, out bool closeProjectExecuted ) );
            Assert.True( closeProjectExecuted );
            Assert.Equal( 0, mProject.Collection.Count );
            Assert.Equal( Offline, sensor.OnlineState );
            Assert.Equal( Offline, gateway.OnlineState );

            // A new tree with a sensor on each of the gateway's two channels, all offline, checks
            // that clearing covers every channel.
            Add( gateway = Add( null, "Gateway" ), "Sensor" );
            Add( gateway.Childs.Item( 2 ), "Sensor" );
            Assert.True( PlugInHelper.ClearProject( mKernel, mProject, out closeProjectExecuted ) );
        }

        [Fact]
        public void TheTreeIsWalkedFromTheRoots()
        {
            IPACTwareProjectNode gateway = Add( null, "Gateway" );
            IPACTwareProjectNode sensor = Add( gateway, "Sensor" );
            IPACTwareProjectNode bus = gateway.Childs.Item( 1 );

            Assert.Same( gateway, Assert.Single( PlugInHelper.GetRootNodes( mProject ) ) );
            // Index 0 is the first channel; the walking helpers count from 0.
            Assert.Same( bus, PlugInHelper.GetChannelNode( gateway, 0 ) );
            Assert.Same( bus, PlugInHelper.GetChannelNode( gateway, "Bus" ) );
            Assert.Same( bus, PlugInHelper.GetChannelNodeWithChild( gateway, "Bus" ) );
            Assert.Same( sensor, PlugInHelper.GetChildDTMNode( gateway ) );
            // Channel 0, device 0: the first device on the first channel.
            Assert.Same( sensor, PlugInHelper.GetChildDTMNode( gateway, 0, 0 ) );
            Assert.Equal( 2, PlugInHelper.GetFdtChannels( gateway ).Count );
        }

        [Fact]
        public void GetMenuItemUITypInfoReadsTheFirstItemOfTheType()
        {
            Menu menu = new Menu { new MenuItem( Parameter, "parameters" ), new MenuItem( Diagnosis, "first" ), new MenuItem( Diagnosis, "second" ) };
            // With two Diagnosis items, the first one's text is returned.
            Assert.Equal( "first", PlugInHelper.GetMenuItemUITypInfo( menu, Diagnosis ) );
        }

        [Fact]
        public void DownloadAndUploadBlockUntilAnOnlineDeviceAnswers()
        {
            IPACTwareProjectNode gateway = Add( null, "Gateway" );
            PlugInHelper.ConnectSynchroneously( mKernel, gateway );
            using ( ProjectActionManager manager = new ProjectActionManager( mKernel ) ) {
                Assert.True( manager.DownloadNodeSynchronously( gateway ) );
                Assert.True( manager.UploadNodeSynchronously( gateway ) );

                // These calls only start the transfer; the sleeps give the results time to arrive
                // before the next step.
                manager.DownloadNode( gateway );
                Thread.Sleep( 200 );
                Assert.True( manager.DisconnectNode( gateway, true ) );
                manager.UploadNode( gateway );
                Thread.Sleep( 200 );
                Assert.True( manager.ConnectNode( Add( null, "Sensor" ), true, null ) );
            }
        }

        // The rules and error paths that the jobs rest on.

        [Fact]
        public void AddingAnUnknownNameOrProgIdGivesNullAndItsError()
        {
            // Catalogue names and ProgIds match only with the same case, unlike channel names, so
            // the lowercase forms are unknown.
            Assert.Null( Add( null, "sensor" ) );
            Assert.Equal( "DTM with name 'sensor' doesn't exist", mError );
            Assert.Null( PlugInHelper.AddDTMNodeByProgId( mKernel, null, "test.sensor", ref mError ) );
            Assert.Equal( "DTM with ProgId 'test.sensor' doesn't exist", mError );
            // A failed add leaves the project unchanged.
            Assert.Equal( 0, mProject.Collection.Count );
        }

        [Fact]
        public void AddingUnderAnUnknownParentGivesNullAndItsError()
        {
            // A device from a second kernel: its id does not exist in mKernel's project, so the
            // frame refuses to add anything under it.
            IPACTwareProjectNode stranger = PlugInHelper.AddDTMNode( new Kernel( mSensor ), null, "Sensor", ref mError );
            Assert.Null( Add( stranger, "Sensor" ) );
            Assert.Equal( "AddProjectNode(...) couldn't be started", mError );
        }

        [Fact]
        public void ConnectAndWaitUntilOnlineEndsEarlyOnAKernelError()
        {
            IPACTwareProjectNode slow = Add( null, "Slow" );
            // A kernel error after 500 ms, well before Slow's 3 s connect finishes.
            Task.Delay( 500 ).ContinueWith( delay => mKernel.AddError() );
            Stopwatch watch = Stopwatch.StartNew();
            Assert.False( PlugInHelper.ConnectAndWaitUntilOnline( mKernel, slow, 10 ) );
            // Ending below 2 s shows that the error stopped the wait, not the connect result or
            // the 10 s limit.
            Assert.InRange( watch.ElapsedMilliseconds, 0, 2000 );
        }

        [Fact]
        public void ConnectAndWaitUntilOnlineGivesUpAtItsTimeLimit()
        {
            IPACTwareProjectNode slow = Add( null, "Slow" );
            Stopwatch watch = Stopwatch.StartNew();
            Assert.False( PlugInHelper.ConnectAndWaitUntilOnline( mKernel, slow, 1 ) );
            // With a one-second limit and a three-second connect, the call gives up after about a
            // second; the range allows for scheduling delays.
            Assert.InRange( watch.ElapsedMilliseconds, 900, 2500 );
        }

        [Fact]
        public void ConnectingAChannelDoesNothing()
        {
            IPACTwareProjectNode bus = Add( null, "Gateway" ).Childs.Item( 1 );
            Assert.False( PlugInHelper.ConnectSynchroneously( mKernel, bus ) );
            Assert.Equal( Offline, bus.OnlineState );
        }

        [Fact]
        public void ClearingAnEmptyProjectRemovesNothing()
        {
            Assert.True( PlugInHelper.ClearProject( mKernel, mProject, out bool closeProjectExecuted ) );
            // Nothing was removed, so the flag stays false even though the call succeeds.
            Assert.False( closeProjectExecuted );
        }

        [Fact]
        public void WalkingSkipsChannelsWithoutAChildAndRefusesChannelsForDevices()
        {
            IPACTwareProjectNode gateway = Add( null, "Gateway" );
            // The second channel, "BUS", gets both sensors, and "Bus" stays empty.
            IPACTwareProjectNode second = gateway.Childs.Item( 2 );
            Add( second, "Sensor" );
            IPACTwareProjectNode sensor = Add( second, "Sensor" );

            Assert.Same( second, PlugInHelper.GetChannelNode( gateway, 1 ) );
            Assert.Same( sensor, PlugInHelper.GetChildDTMNode( gateway, 1, 1 ) );
            // "bus" matches both channels without regard to case, and the first one, Bus, is
            // returned.
            Assert.Same( gateway.Childs.Item( 1 ), PlugInHelper.GetChannelNode( gateway, "bus" ) );
            // This one skips Bus, which holds no device, and returns BUS.
            Assert.Same( second, PlugInHelper.GetChannelNodeWithChild( gateway, "bus" ) );
            // Likewise, the first channel that has a device is BUS, so its first sensor is
            // returned.
            Assert.Same( second.Childs.Item( 1 ), PlugInHelper.GetChildDTMNode( gateway ) );
            // A sensor's driver object has no channels, so this gives null rather than an empty
            // collection.
            Assert.Null( PlugInHelper.GetFdtChannels( sensor ) );
            // second is a channel, not a device, so it has no channels to look up by index or by
            // name.
            Assert.Null( PlugInHelper.GetChannelNode( second, 0 ) );
            Assert.Null( PlugInHelper.GetChannelNode( second, "Sensor" ) );
        }

        [Fact]
        public void AMenuWithoutTheTypeGivesEmpty()
        {
            Menu menu = new Menu { new MenuItem( Diagnosis, "diagnosis" ) };
            // The missing type gives an empty string, not null.
            Assert.Equal( "", PlugInHelper.GetMenuItemUITypInfo( menu, Parameter ) );
        }

        [Fact]
        public void DownloadAndUploadFailForAnOfflineDevice()
        {
            IPACTwareProjectNode gateway = Add( null, "Gateway" );
            using ( ProjectActionManager manager = new ProjectActionManager( mKernel ) ) {
                Assert.False( manager.DownloadNodeSynchronously( gateway ) );
                Assert.False( manager.UploadNodeSynchronously( gateway ) );
            }
        }
    }
}
