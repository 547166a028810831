// Does the frame's part with the stand-in frame from stubs/ and calls each job of the library once,
// from the main thread, so that the calls taking the UI thread are marshalled to it.
using System;
using System.IO;
using Frame;
using Pactware.PlugInHelper;
using PWID;

Kernel kernel = new Kernel(
    new CatalogueEntry( "Gateway", "Example.Gateway", 100, "Channel 1" ),
    new CatalogueEntry( "Level sensor", "Example.LevelSensor", 100 ),
    new CatalogueEntry( "Valve", "Example.Valve", 100 ) );
// One dedicated thread runs the queued calls in order, and the calls given ui are marshalled to
// it.
UiThread ui = new UiThread();
// A fresh temporary folder on each run, so an earlier project file is never reopened.
string file = Path.Combine( Directory.CreateTempSubdirectory().FullName, "example.project" );
// Receives by ref the text of the latest failed add, as printed after the unknown "Pump".
string error = "";

// Creating the project empties it, so the next line prints 0 nodes.
Console.WriteLine( "CreatePactwareProject: " + PlugInHelper.CreatePactwareProject( file, kernel, ui ) );
// The kernel keeps a single project object, and opening or clearing refills its Collection, so
// this reference stays valid through the open at the end.
IPACTwareProject project = PlugInHelper.GetPactwareProject( kernel, ui );
Console.WriteLine( "GetPactwareProject: {0} nodes", project.Collection.Count );
Console.WriteLine( "GetCatalogue: {0} entries", PlugInHelper.GetCatalogue( kernel, ui ).Count );
// Catalogue ids are new GUIDs made by each CatalogueEntry, so this output differs on every run.
Console.WriteLine( "GetDTMCatalogID: " + PlugInHelper.GetDTMCatalogID( kernel, "Level sensor" ) );
string valveId = PlugInHelper.GetDTMCatalogIdByProgId( kernel, "Example.Valve" );
Console.WriteLine( "GetDTMCatalogIdByProgId: " + valveId );
IPACTwareProjectNode gateway = PlugInHelper.AddDTMNode( kernel, null, "Gateway", ref error );
IPACTwareProjectNode sensor = PlugInHelper.AddDTMNodeByProgId( kernel, gateway, "Example.LevelSensor", ref error );
IPACTwareProjectNode valve = PlugInHelper.AddDTMNode( kernel, gateway, "Valve", ref error );
Console.WriteLine( "AddDTMNode: {0}, {1} under {2}", gateway.Tagname, valve.Tagname, valve.Parents.Item( 1 ).Tagname );
Console.WriteLine( "AddDTMNodeByProgId: {0} under {1}", sensor.Tagname, sensor.Parents.Item( 1 ).Tagname );
Console.WriteLine( "AddDTMNode of an unknown name is null: {0}, {1}", PlugInHelper.AddDTMNode( kernel, null, "Pump", ref error ) == null, error );
Console.WriteLine( "ConnectAndWaitUntilOnline, gateway offline: " + PlugInHelper.ConnectAndWaitUntilOnline( kernel, sensor, 5 ) );
// Connecting the gateway first is what lets the sensor under it go online on the next line.
Console.WriteLine( "ConnectSynchroneously, gateway: " + PlugInHelper.ConnectSynchroneously( kernel, gateway ) );
Console.WriteLine( "ConnectSynchroneously, sensor: " + PlugInHelper.ConnectSynchroneously( kernel, sensor ) );
// The state is read right after starting, usually within the 100 ms connect time, so it typically
// shows Connecting.
Console.WriteLine( "Connect (start only), valve: {0}, {1}", PlugInHelper.Connect( kernel, valve ), valve.OnlineState );
Console.WriteLine( "GetRootNodes: {0} root(s)", PlugInHelper.GetRootNodes( project ).Length );
// Indexes here are 0-based, unlike the 1-based Item of the frame's collections.
Console.WriteLine( "GetChannelNode by index: " + PlugInHelper.GetChannelNode( gateway, 0 ).Tagname );
// Channel names match regardless of case, so "CHANNEL 1" finds "Channel 1".
Console.WriteLine( "GetChannelNode by name: " + PlugInHelper.GetChannelNode( gateway, "CHANNEL 1" ).Tagname );
Console.WriteLine( "GetChannelNodeWithChild: " + PlugInHelper.GetChannelNodeWithChild( gateway, "channel 1" ).Tagname );
Console.WriteLine( "GetChildDTMNode: " + PlugInHelper.GetChildDTMNode( gateway ).Tagname );
// Channel 0, device 1 is the second device under "Channel 1", the valve.
Console.WriteLine( "GetChildDTMNode( 0, 1 ): " + PlugInHelper.GetChildDTMNode( gateway, 0, 1 ).Tagname );
Console.WriteLine( "GetFdtChannels: {0} channel(s)", PlugInHelper.GetFdtChannels( gateway ).Count );
Menu menu = new Menu {
    new MenuItem( PACTwareEnumUserinterfaceType.PACTwareEnumUserinterfaceType_Parameter, "Parameters" ),
    new MenuItem( PACTwareEnumUserinterfaceType.PACTwareEnumUserinterfaceType_Diagnosis, "Diagnosis" ) };
Console.WriteLine( "GetMenuItemUITypInfo: " + PlugInHelper.GetMenuItemUITypInfo( menu, PACTwareEnumUserinterfaceType.PACTwareEnumUserinterfaceType_Diagnosis ) );
using ( ProjectActionManager manager = new ProjectActionManager( kernel ) ) {
    Console.WriteLine( "DownloadNodeSynchronously: " + manager.DownloadNodeSynchronously( sensor ) );
    Console.WriteLine( "UploadNodeSynchronously: " + manager.UploadNodeSynchronously( sensor ) );
}
Console.WriteLine( "Disconnect, sensor: " + PlugInHelper.Disconnect( kernel, sensor ) );
Console.WriteLine( "SaveProject: " + PlugInHelper.SaveProject( file, kernel, ui ) );
// Arguments are evaluated left to right, so closed and the node count are read after the project
// has been cleared.
Console.WriteLine( "ClearProject: {0} ({1}), {2} nodes left", PlugInHelper.ClearProject( kernel, project, out bool closed ), closed, project.Collection.Count );
// The saved file holds the gateway, sensor and valve with their ids, and reopening rebuilds the
// channel too, giving 4 nodes.
Console.WriteLine( "OpenPactwareProject: {0}, {1} nodes", PlugInHelper.OpenPactwareProject( file, kernel, ui ), project.Collection.Count );
Console.WriteLine( "AddNode: {0}, {1} root(s)", PlugInHelper.AddNode( project, valveId, ui ), PlugInHelper.GetRootNodes( project ).Length );
// Index 1 is the root just added after the gateway; the cast is needed because a project node
// exposes no id of its own.
string addedId = ((IPACTwareDescriptor)PlugInHelper.GetRootNodes( project )[1]).id;
Console.WriteLine( "RemoveNode: {0}, {1} root(s)", PlugInHelper.RemoveNode( project, addedId, ui ), PlugInHelper.GetRootNodes( project ).Length );
