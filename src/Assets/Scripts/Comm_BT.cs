using UnityEngine;
using System.Net.Sockets;
using System.IO;
using System.Text;

public class Comm_BT : MonoBehaviour {
	
	public static System.IO.Ports.SerialPort sp = new System.IO.Ports.SerialPort("COM4", 9600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
	private byte[] buffer = new byte[Comm_BT.sp.ReadBufferSize];
	
	public string message;
	public string message1;
	public string message2;
	private string command;
	
	public Robot robot;
	
	private static NetworkStream networkStream;
	private static TcpClient clientSocket;
	
	public GameObject obstacle;
	
	// port
	private static string prtNo = "4445";
	private static TcpClient mySocket;
	private static NetworkStream theStream;
	private static StreamWriter theWriter;
	private static StreamReader theReader;
	private static System.Threading.Tasks.Task<string> lineRead; // line on its way from the algorithm
	
	
	// mode 0 = Bluetooth
	// mode 1 = execute Robot action
	// mode 2 = manual control
	// mode 3 = Algorithm connection
	
	public static int mode = 1;	
	public static int returnMode = 1;
	private static int connectedMode=1; 
	// 0 = waiting for bluetooth connection
	// 1 = waiting for command
	// 2 = waiting for algorithm connection
	
	private static bool socketReady = false; // check if socket connected
	private static string Host = "localhost"; // OR USE YOUR LAPTOP IP ADDRESS
	
	private static int Port = int.Parse(prtNo);
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		try{
			// Read bluetooth command
			if(mode==0 && sp.BytesToRead > 0){
				
				int bytesRead = sp.Read(buffer, 0, buffer.Length);			
				// The whole chunk read is one command, so "u" and "r" arriving in one read give
				// "ur", which matches no branch.
				command =  System.Text.Encoding.ASCII.GetString(buffer,0,bytesRead);
				
				// check if android connected (to stop reading incase disconnect)
				if(command == "btinterface"){
					connectedMode = 1;
				}
				
				else if (command == "disconnect") {
					connectedMode = 2;	
				}
				else if(command=="u"){
					Robot.commandInt=1;
					mode =1;
				}
				
				else if(command=="r"){
					Robot.commandInt=2;
					mode =1;
				}
				
				else if(command=="l"){
					Robot.commandInt=3;
					mode =1;
				}
				
				else if(command=="b"){
					Robot.commandInt=4;
					mode =1;
				}
				
				else if(command=="s"){
					Robot.commandInt=5;
					mode =1;
				}
			}				

			// Robot action
			else if(mode==1){

			}
			
			// Keyboard Control
			else if(mode==2){
				// Move Front
				if(Input.GetKeyDown(KeyCode.UpArrow)){
					Robot.commandInt=1;
					mode =1;
				}
				// Rotate CW
				else if(Input.GetKeyDown(KeyCode.RightArrow)){
					Robot.commandInt=2;
					mode =1;
				}
				// Rotate ACW
				else if(Input.GetKeyDown(KeyCode.LeftArrow)){
					Robot.commandInt=3;
					mode =1;
				}
				// Move Back
				else if(Input.GetKeyDown(KeyCode.DownArrow)){
					Robot.commandInt=4;
					mode =1;
				}
				// Sense state
				else if(Input.GetKeyDown(KeyCode.Space)){
					Robot.commandInt=5;
					mode =1;
				}
			}
			// Algorithm connection mode
			else if(mode==3 && (command = readSocket()) != null){
				command = command.Trim();
				
				// Set to waiting if algo disconnects
				connectedMode = 1;
				if(command == "disconnect"){
					connectedMode = 0;
				}
				
				//U,R,L,B,S
				else if(command=="u"){
					Robot.commandInt=1;
					mode =1;
				}
				
				else if(command=="r"){
					Robot.commandInt=2;
					mode =1;
				}
				
				else if(command=="l"){
					Robot.commandInt=3;
					mode =1;
				}
				
				else if(command=="b"){
					Robot.commandInt=4;
					mode =1;
				}
				
				else if(command=="s"){
					Robot.commandInt=5;
					mode =1;
				}
			}
		}catch(System.Exception){
			
		}
	}
	
	// Create buttons
	void OnGUI() {
		// Label
		if(connectedMode == 0){
			GUI.Label(new Rect(Screen.width/2-100, Screen.height/2-15, 200, 30), "Waiting for bluetooth connection..");
		}
		if(connectedMode == 2){
			GUI.Label(new Rect(Screen.width/2-100, Screen.height/2-15, 200, 30), "Waiting for algorithm connection..");
		}
				
		// LOAD MAP BUTTON
		if(GUI.Button(new Rect(0,0,150,30), "Load Map From File")){
			// Destroy existing map
			GameObject oldObstacle;
			// Find returns one match per call. DestroyImmediate removes it at once, whereas
			// Destroy waits until the frame ends, so Find would keep returning the same object
			// forever.
			while((oldObstacle = GameObject.Find("Obstacle(Clone)")) != null){
				DestroyImmediate(oldObstacle);
			}
			// Load new map
			loadFile();
		}
		
		// RESTART
		if(GUI.Button(new Rect(0,30,150,30), "Restart")){
			Robot.commandInt=6;
		}		
		
		// BLUETOOTH INTERFACE BUTTON
		if(GUI.Button(new Rect(0,60,150,30), "Android Mode")){
			// OpenConnection closes a port that is already open instead of opening it, so closing
			// first makes it take the opening branch.
			sp.Close();
			OpenConnection(); 
			connectedMode = 0;
			mode = 0;
			returnMode = 0;
		}
		
		// ALGORITHM CONNECTION BUTTON
		if(GUI.Button(new Rect(0,90,150,30), "Algorithm Mode")){
			connectedMode = 2;
			mode = 3;
			returnMode = 3;
			setupSocket();
		}
		
		// MANUAL CONTROL BUTTON
		if(GUI.Button(new Rect(0,120,150,30), "Manual Mode")){
			sp.Close();
			connectedMode = 1;
			mode = 2;	
			returnMode = 2;
		}
		
		// PORT LABEL
		GUI.Label(new Rect(0,150,30,30), "Port: ");
		// PORT TEXT BOX
		prtNo = GUI.TextField (new Rect(40, 150, 100, 20), prtNo);
		
	}
	
	
	public void OpenConnection() {
		
		if (Comm_BT.sp != null) {
			if (Comm_BT.sp.IsOpen) {
				Comm_BT.sp.Close ();
				
				message = "Closing port, because it was already open!";
				
				print (message);
				
			} else {
				Comm_BT.sp.Open();

				//this is important so that unity doesnt hang
				Comm_BT.sp.ReadTimeout = 1000;
				
				// send message
				message = "Port Opened!";
				print (message);
			}
		} else {
			if (Comm_BT.sp.IsOpen) {
				print ("Port is already open");

			} else {
				print ("Port == null");

			}
		}
	}
	
	
	void OnApplicationQuit() {
		
		sp.Close ();
		closeSocket ();
	}
	
	
	private void loadFile()
	{
		string line;
		string ch;
		
		FileInfo mapFile = new FileInfo("Map.txt"); //Input file name.
		StreamReader reader = mapFile.OpenText();
		
		int i =0;
		
		do
		{
			line = reader.ReadLine();  
			if(line == null)
			{
				break;
			}
			for(int j =0; j<line.Length; j++)
			{
				ch = line.Substring(j,1);
				if(ch == "1")
				{
					// Row i of the file maps to x = -9 + i and column j to z = -9.5 + j. A "1" at
					// row 2, column 3 puts an obstacle at (-7, 0.5, -6.5); any other character
					// leaves the cell empty.
					Instantiate(obstacle, new Vector3(-9+i, 0.5f, -9.5f+j), Quaternion.identity);
				} // end of if ch==1
				
			} // end of line for j loop
			i=i+1;
			
		}while(line != null);
		
		reader.Close();
	} // end of function
	
	// Send front sensor output to algorithm side
	public static void writeFrontSense(string data){
		// Robot restores mode to returnMode before calling this, so output goes out only when
		// Android or Algorithm mode was chosen; manual mode sends nothing.
		if(mode==0){
			// Bluetooth
			Comm_BT.sp.Write(data);
		}
		else if(mode==3){
			// Algo connection
			writeSocket(data);
		}
	}

	// Socket methods --------->
	public void setupSocket() {
		try {
			// Parsed again here so a port typed in the text box takes effect. Non-numeric text
			// throws and is logged by the catch, leaving socketReady as it was.
			Port = int.Parse(prtNo);
			mySocket = new TcpClient(Host, Port);
			theStream = mySocket.GetStream();
			theWriter = new StreamWriter(theStream);	
			theReader = new StreamReader(theStream);
			// Drops a read still pending on the previous reader so the next readSocket reads from
			// this stream.
			lineRead = null;
			socketReady = true;
		}
		catch (System.Exception e) {
			// Something went wrong
			UnityEngine.Debug.Log("Socket error:" + e);
		}
		
		writeSocket("START");
	}
	
	public static void setupSocket2() {
		try {
			Port = int.Parse(prtNo);
			mySocket = new TcpClient(Host, Port);
			theStream = mySocket.GetStream();
			theWriter = new StreamWriter(theStream);	
			theReader = new StreamReader(theStream);
			lineRead = null;
			socketReady = true;

		}
		catch (System.Exception e) {
			// Something went wrong
			UnityEngine.Debug.Log("Socket error:" + e);
		}
	}
	
	// Writes String
	public static void writeSocket(string theLine) {
		if (!socketReady)
			return;
		// Add \r\n so that algorithm python can recv a string and send it back
		theWriter.Write(theLine + "\r\n");
		// StreamWriter buffers, so without Flush the line could stay in memory instead of reaching
		// the algorithm side.
		theWriter.Flush();
	}
	
	// Read String (null until a whole line has come, so that the frame does not wait for it)
	public string readSocket() {
		// Only one ReadLineAsync is pending at a time, and it carries over between frames. Result
		// is read only after the task has completed, so it does not block; at end of stream it is
		// null, which Update treats as nothing received.
		if (lineRead == null)
			lineRead = theReader.ReadLineAsync();
		if (!lineRead.IsCompleted)
			return null;
		string line = lineRead.Result;
		lineRead = null;
		return line;
	}
	
	// Close socket (ON APPLICATION QUIT)
	public static void closeSocket() {
		if (!socketReady)
			return;
		theWriter.Close();
		theReader.Close();
		mySocket.Close();
		socketReady = false;
	}
	
	// Fix no connection error
	public void maintainConnection(){
		if(!theStream.CanRead){
			setupSocket();
		}
	}
	// <------ Socket methods

	// Place holder
	private void readAlgo(){
	}
}
