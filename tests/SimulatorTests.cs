using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Each mode and action through the player's scene and frame step; one class, as the scripts share static state
public class SimulatorTests : IDisposable {
	// Line i, character j -> (-9+i, -9.5+j). From the start (-8, -8.5): (1,5) ahead, 4 away, then 3 after
	// a move; (1,12) ahead, 11 away; (3,1) to the right. Around (-1, -1.5): (8,10), (10,8), (8,6), (6,8)
	static string[] map = { "", "0000010000001", "", "01", "", "", "000000001", "", "00000010001", "", "000000001" };
	Comm_BT comm;
	Transform robot;

	public SimulatorTests(){
		// Each test gets its own empty working directory, so its Map.txt and the COM4 and android
		// links never reach another test.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		File.WriteAllLines("Map.txt", map);
		// A new run starts with no command (Restart leaves its 6 behind)
		Robot.commandInt = 0;
		comm = Player.buildScene();
		robot = comm.robot.transform;
	}

	public void Dispose(){
		comm.gameObject.SendMessage("OnApplicationQuit");
	}

	// Frames from the input until the robot's action has ended
	static int act(string input){
		int frames = 0;
		do{
			Player.step(frames++ == 0 ? input : null);
		}while(Robot.commandInt != 0);
		return frames;
	}

	// Frames until what was sent from outside has come in and been acted on
	static void until(Func<bool> done){
		for(int frame = 0; !done() && frame < 100; frame++){
			Player.step(null);
			Thread.Sleep(20);
		}
	}

	// Where the obstacles are that are highlighted red, or green
	static string[] lit(bool red){
		// The test is a channel of exactly 1. An obstacle that has not been highlighted keeps the
		// default colour, whose channels are all 0.
		return GameObject.scene.Where(g => g.name == "Obstacle(Clone)" && (red ? g.transform.renderer.material.color.r : g.transform.renderer.material.color.g) == 1f).Select(g => g.transform.position.ToString()).ToArray();
	}

	static TcpListener listen(){
		// Port 0 lets the system pick a free port. The typed line is the box's label "Port: "
		// followed by the number.
		TcpListener algo = new TcpListener(IPAddress.Loopback, 0);
		algo.Start();
		Player.step("Port: " + ((IPEndPoint)algo.LocalEndpoint).Port);
		return algo;
	}

	[Fact]
	public void loadMapPlacesAnObstacleForEachOneAndReplacesTheLastMap(){
		// The first load runs with no Map.txt. After the next two loads, only the second map's two
		// obstacles are left.
		File.Delete("Map.txt");
		Player.step("Load Map From File");
		File.WriteAllLines("Map.txt", new[]{ "0", "001", "1" });
		Player.step("Load Map From File");
		Player.step("Load Map From File");
		// Row 1, character 2 gives (-9+1, -9.5+2) = (-8, -7.5). Row 2, character 0 gives (-7,
		// -9.5).
		Assert.Equal(new[]{ "(-8.0, 0.5, -7.5)", "(-7.0, 0.5, -9.5)" }, GameObject.scene.Where(g => g.name == "Obstacle(Clone)").Select(g => g.transform.position.ToString()));
	}

	[Fact]
	public void restartPutsTheRobotBackAtTheStart(){
		robot.position = new Vector3(2f, 0.5f, 3f);
		Player.step("Restart");
		Player.step(null);
		Assert.Equal("(-8.0, 0.5, -8.5)", robot.position.ToString());
	}

	[Fact]
	public void manualModeArrowMovesOneCellAndSenses(){
		Player.step("Load Map From File");
		Player.step("Manual Mode");
		Assert.Equal(11, act("UpArrow"));
		Assert.Equal("(-8.0, 0.5, -7.5)", robot.position.ToString());
		Assert.Equal(new[]{ "(-8.0, 0.5, -4.5)" }, lit(false));
	}

	[Fact]
	public void sense180SeesOnlyTheSideTheSensorFacesAfterEachTurn(){
		Player.step("Manual Mode");
		robot.position = new Vector3(-1f, 0.5f, -1.5f);
		foreach(string[] turn in new[]{ new[]{ "RightArrow", "(1.0, 0.5, -1.5)" }, new[]{ "LeftArrow", "(-1.0, 0.5, 0.5)" }, new[]{ "LeftArrow", "(-3.0, 0.5, -1.5)" }, new[]{ "LeftArrow", "(-1.0, 0.5, -3.5)" } }){
			// The turn's own sense and the next one see the side faced after the turn
			foreach(string key in new[]{ turn[0], "Space" }){
				// Reloading gives fresh obstacles with no colour, so lit shows only what this
				// key's sense highlighted.
				Player.step("Load Map From File");
				act(key);
				Assert.Equal(new[]{ turn[1] }, lit(false));
			}
		}
	}

	[Fact]
	public void rangeSenseHighlightsRedWhatIsAheadWithinSeven(){
		Player.step("Load Map From File");
		// Facing +z from (-8, -8.5), cell (1,5) is 4 ahead and cell (1,12) is 11 ahead, so only
		// the first turns red.
		comm.robot.rangeSense();
		Assert.Equal(new[]{ "(-8.0, 0.5, -4.5)" }, lit(true));
	}

	[Fact]
	public void algorithmModeDrivesTheRobotFromTheTypedPort(){
		Player.step("Load Map From File");
		TcpListener algo = listen();
		Player.step("Algorithm Mode");
		Assert.True(algo.Pending());
		using TcpClient link = algo.AcceptTcpClient();
		link.ReceiveTimeout = 5000;
		StreamReader reader = new StreamReader(link.GetStream());
		StreamWriter writer = new StreamWriter(link.GetStream()){ AutoFlush = true };
		Assert.Equal("START", reader.ReadLine());
		// A frame goes on while the algorithm sends nothing
		Assert.True(Task.Run(() => Player.step(null)).Wait(2000));
		foreach(string[] command in new[]{ new[]{ "s", "|" }, new[]{ "u", "6,2|" } }){
			writer.WriteLine(command[0]);
			until(() => link.Available > 0);
			Assert.Equal(command[1], reader.ReadLine());
		}
		Assert.Equal("(-8.0, 0.5, -7.5)", robot.position.ToString());
		// Quitting closes the connection
		comm.gameObject.SendMessage("OnApplicationQuit");
		Assert.Null(reader.ReadLine());
		algo.Stop();
	}

	[Fact]
	public void algorithmModeWithNothingListeningLogsTheErrorAndWaits(){
		StringWriter log = new StringWriter();
		// Debug.Log writes to the console, so the log is read back from Console.
		Console.SetOut(log);
		// Stopping the listener leaves its port with nothing listening, so the script's connection
		// fails.
		listen().Stop();
		Player.step("Algorithm Mode");
		Player.step(null);
		Assert.Contains("Socket error:", log.ToString());
		Assert.Contains("Waiting for algorithm connection..", GUI.labels);
	}

	[Fact]
	public void androidModeDrivesTheRobotOverCom4(){
		Player.step("Load Map From File");
		// socat joins two ptys: the scene's end as COM4 and the tablet's end as android, both in
		// the test's directory.
		Process socat = Process.Start("socat", "pty,link=COM4,raw,echo=0 pty,link=android,raw,echo=0");
		try{
			while(!File.Exists("COM4") || !File.Exists("android")){
				Thread.Sleep(50);
			}
			using FileStream tablet = new FileStream("android", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			Player.step("Android Mode");
			// A frame goes on while the tablet sends nothing
			Stopwatch frame = Stopwatch.StartNew();
			Player.step(null);
			Assert.InRange(frame.ElapsedMilliseconds, 0, 500);
			Assert.Contains("Waiting for bluetooth connection..", GUI.labels);
			tablet.Write(Encoding.ASCII.GetBytes("btinterface"));
			until(() => !GUI.labels.Contains("Waiting for bluetooth connection.."));
			Assert.DoesNotContain("Waiting for bluetooth connection..", GUI.labels);
			tablet.Write(Encoding.ASCII.GetBytes("u"));
			// The command counts as received once the robot has started an action. act then runs
			// that action to its end.
			until(() => Robot.commandInt != 0);
			act(null);
			byte[] sense = new byte[64];
			Assert.Equal("6,2|", Encoding.ASCII.GetString(sense, 0, tablet.Read(sense, 0, sense.Length)));
			Assert.Equal("(-8.0, 0.5, -7.5)", robot.position.ToString());
		}finally{
			Player.step("Manual Mode");
			socat.Kill();
		}
	}
}
