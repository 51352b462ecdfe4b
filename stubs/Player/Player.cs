// Stand-in for the Unity player and the scene: builds the scene's objects, calls Start once, then
// Update and OnGUI about 30 times a second, and OnApplicationQuit at the end. Each line typed on
// standard input is one frame's input (see README); "quit" or the end of input ends the run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public class Player {
	static GameObject[] scripts;
	static List<string> shown = new List<string>();
	static string pose;

	// The robot (the basket ball: no renderer, no collider) at the start, turned to face +z,
	// the obstacle prefab (an asset, not in the scene) and Comm_BT as the scene sets them
	public static Comm_BT buildScene(){
		GameObject.scene.Clear();
		GameObject obstacle = new GameObject("Obstacle");
		obstacle.AddComponent<Collider>();
		obstacle.AddComponent<Renderer>();
		GameObject robot = new GameObject("Robot");
		robot.transform.position = new Vector3(-8f, 0.5f, -8.5f);
		robot.transform.Rotate(0f, 180f, 0f);
		GameObject bt = new GameObject("Comm_BT");
		Comm_BT comm = bt.AddComponent<Comm_BT>();
		comm.robot = robot.AddComponent<Robot>();
		comm.obstacle = obstacle;
		scripts = new GameObject[]{ bt, robot };
		GameObject.scene.AddRange(scripts);
		send("Start");
		return comm;
	}

	// One frame with what was typed in it, then what a person would see change
	public static void step(string input){
		Input.inputString = input;
		GUI.labels.Clear();
		send("Update");
		// OnGUI runs once a frame here; Unity calls it at least twice a frame, for layout and
		// repaint, and again for each input event.
		send("OnGUI");
		foreach(string label in GUI.labels.Except(shown)){
			Debug.Log(label);
		}
		shown = GUI.labels.ToList();
		Transform robot = scripts[1].transform;
		string now = "Robot at " + robot.position + " heading " + robot.eulerAngles.y;
		if(now != pose && idle()){
			Debug.Log(pose = now);
		}
	}

	// No move, turn or sense under way (Restart keeps commandInt at 6)
	static bool idle(){
		return Robot.commandInt == 0 || Robot.commandInt == 6;
	}

	// A script's exception is logged and the frame goes on, as in Unity
	static void send(string message){
		foreach(GameObject g in scripts){
			try{
				g.SendMessage(message);
			}catch(TargetInvocationException e){
				Debug.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
			}
		}
	}

	static void Main(){
		buildScene();
		ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
		new Thread(() => { string line; do typed.Enqueue(line = Console.ReadLine()); while(line != null); }){ IsBackground = true }.Start();
		while(true){
			// A line waits for a frame with no input, and while the robot is in an action
			string line = null;
			if(Input.inputString == null && idle() && typed.TryDequeue(out line) && (line == null || line.Trim() == "quit")){
				break;
			}
			step(line == null ? null : line.Trim());
			Thread.Sleep(33);
		}
		send("OnApplicationQuit");
	}
}
