using UnityEngine;

public class Robot : MonoBehaviour {

	private static int speed = 5;

	/// <summary>
	/// Static, so it is shared by every Robot; it counts frames of the current command only.
	/// </summary>
	private static int frameCount;
	
	// Move 90cm
	private int MOVE_FRAME = 10;
	
	// Rotate 90 degrees
	private int ROTATE_FRAME = 10;

	// Current command to execute
	public static int commandInt;

	// Current robot direction facing
	private string direction = "front";
	// Use this for initialization
	void Start () {

	}
	
	void Update () {
		if(commandInt ==1){
			Forward();
		}
		else if(commandInt ==2){
			CWRotate ();	
		}
		else if(commandInt ==3){
			ACWRotate ();
		}
		else if(commandInt ==4){
			Reverse ();
		}
		
		// Sense
		else if(commandInt ==5){
			Sense180();
		}
		
		// Reset position
		else if(commandInt ==6){
			// commandInt stays 6, so the position is set again every frame until another command
			// replaces it. Rotation and direction are not reset.
			transform.position = new Vector3(-8f, 0.5f, -8.5f);
		}
	}
	
	public void Forward(){
		// frameCount starts at 0, so the robot moves on 10 frames, 10 × 0.1 = 1 unit along local
		// -z, and finishes on the 11th.
		if(frameCount!=MOVE_FRAME){
			transform.Translate(0f, 0f, -0.1f);
			frameCount+=1;
		}
		else{
			//Front Sense
			Sense180 ();
			// Return to manual/bluetooth control mode
			Comm_BT.mode = Comm_BT.returnMode;
			frameCount = 0;
			commandInt=0;
		}
	}
	
	public void ACWRotate(){
		// 10 frames × 9° turn the robot 90° anticlockwise seen from above.
		if(frameCount!=ROTATE_FRAME){
			transform.Rotate(0f,-9f,0f);
			frameCount+=1;
		}
		else{
			// Set next sensor direction
			setDirection (0);
			//Front Sense
			Sense180 ();
			// Return to manual/bluetooth control mode
			Comm_BT.mode = Comm_BT.returnMode;
			frameCount = 0;
			commandInt=0;
		}
	}
	
	public void CWRotate(){
		if(frameCount!=ROTATE_FRAME){
			transform.Rotate(0f, 9f, 0f);
			frameCount+=1;
		}	
		else{
			// Set next sensor direction
			setDirection (1);
			// Front Sense
			Sense180 ();
			// Return to manual/bluetooth control mode
			Comm_BT.mode = Comm_BT.returnMode;
			frameCount = 0;
			commandInt=0;
		}
	}

	public void Reverse(){
		if(frameCount!=MOVE_FRAME){
			transform.Translate(0f, 0f, 0.1f);
			frameCount+=1;
		}
		else{
			// Front Sense
			Sense180 ();
			// Return to manual/bluetooth control mode
			Comm_BT.mode = Comm_BT.returnMode;
			frameCount = 0;
			commandInt=0;
		}
	}
	
	// Front sensor
	public void rangeSense(){
		float obstacleX;
		float obstacleZ;
		
		// Sense data to send to algo
		string frontSense = string.Empty;
		// Both capsule ends sit at the robot, so this sweeps a sphere of radius 1 up to 7 units
		// along -transform.forward, the direction Forward moves in.
		RaycastHit[] hitObjects = Physics.CapsuleCastAll(transform.position, transform.position, 1, -transform.forward, 7);

		for (int i = 0; i < hitObjects.Length; i++)
		{
			RaycastHit sensorHit = hitObjects[i];
			// Obstacle detected (Basket ball has no renderer)
			if(sensorHit.collider.renderer){
				// Highlight object
				sensorHit.collider.renderer.material.shader = Shader.Find("Transparent/Diffuse");
				// transparent red
				sensorHit.collider.renderer.material.SetColor ("_Color", new Color(1f,0f,0f,1f));
				
				// Get obstacle x, z
				obstacleX = sensorHit.transform.position.x;
				obstacleZ = sensorHit.transform.position.z;
				
				// Shift back by 8.5
				obstacleZ += 8.5f;
				obstacleZ += 2;
				obstacleX += 8;
				obstacleX += 2;

				// Format output
				frontSense = frontSense + obstacleZ.ToString() + ","+ obstacleX.ToString() + "|";

			} // if has renderer
		} // end of for loop

		Comm_BT.mode = Comm_BT.returnMode;
		frameCount = 0;
		commandInt=0;
		
		// Account for obstacle-less path
		if(frontSense==string.Empty){
			frontSense = "|";
		}
		Comm_BT.writeFrontSense (frontSense);
	}
	
	// Front, Left, Right, Back sensor (For reaction testing)
	public void Sense180(){				
		// Calculate obstacle x/z
		float obstacleX;
		float obstacleZ;

		// Get obstacles in sensor range
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, 3);
		
		// Store sensor data for algo
		string frontSense = string.Empty;
		for (int i = 0; i < hitColliders.Length; i++){
			// Only objects named "Obstacle(Clone)", the name the map loader searches for, are
			// reported, within radius 3 of the robot.
			Collider hitObject = hitColliders[i];
			// Obstacle detected (Note that Basket ball has no renderer)
			if(hitObject.renderer && hitObject.name == "Obstacle(Clone)"){
				// Get obstacle x, z
				obstacleX = hitObject.transform.position.x;
				// With the shifts below, z gains 10.5 and x gains 10. An obstacle at x = -7, z =
				// -6.5 is reported as "4,3|", z first.
				obstacleZ = hitObject.transform.position.z;
				// Account for offset
				obstacleZ += 8.5f;
				obstacleZ += 2;
				obstacleX += 8;
				obstacleX += 2;
				
				// Sense only obstacle in front
				if(direction=="front"){
					// The filters compare world axes, with direction tracking the robot's quarter
					// turns; front means larger world z.
					if(hitObject.transform.position.z > transform.position.z){
						// Highlight
						hitObject.collider.renderer.material.shader = Shader.Find("Transparent/Diffuse");
						// transparent Green
						hitObject.collider.renderer.material.SetColor ("_Color", new Color(0,1f,0,1f));
						// Get data (APPEND is not an oversight)
						frontSense = frontSense + obstacleZ.ToString() + ","+ obstacleX.ToString() + "|";
					}
				}
				else if(direction=="left"){
					if(hitObject.transform.position.x < transform.position.x){
						// Highlight
						hitObject.collider.renderer.material.shader = Shader.Find("Transparent/Diffuse");
						// transparent Green
						hitObject.collider.renderer.material.SetColor ("_Color", new Color(0,1f,0,1f));
						// Get data
						frontSense = frontSense + obstacleZ.ToString() + ","+ obstacleX.ToString() + "|";
					}
				}
				else if(direction=="right"){
					if(hitObject.transform.position.x > transform.position.x){
						// Highlight
						hitObject.collider.renderer.material.shader = Shader.Find("Transparent/Diffuse");
						// transparent Green
						hitObject.collider.renderer.material.SetColor ("_Color", new Color(0,1f,0,1f));
						// Get data
						frontSense = frontSense + obstacleZ.ToString() + ","+ obstacleX.ToString() + "|";
					}
				}
				else if(direction=="back"){
					if(hitObject.transform.position.z < transform.position.z){
						// Highlight
						hitObject.collider.renderer.material.shader = Shader.Find("Transparent/Diffuse");
						// transparent Green
						hitObject.collider.renderer.material.SetColor ("_Color", new Color(0,1f,0,1f));
						// Get data
						frontSense = frontSense + obstacleZ.ToString() + ","+ obstacleX.ToString() + "|";
					}
				}
		
			} // if has renderer
		} // end of for loop

		// Reset calibration frame & setting to manual	
		Comm_BT.mode = Comm_BT.returnMode;
		// Mode and command are cleared before sending, so writeFrontSense sees returnMode rather
		// than 1.
		frameCount = 0;
		commandInt=0;

		// Account for obstacle-less path
		if(frontSense==string.Empty){
			// A bare "|" means no obstacles, so the message sent is never empty.
			frontSense = "|";
		}
		Comm_BT.writeFrontSense (frontSense);
	}

	// Update the robot's sensor position.
	// Use setDirection(0) when turning ACW!, vice versa.
	private void setDirection(int dir){
		// Rotated ACW; model: (0,0) => (0,1)
		if(dir==0){
			// Anticlockwise order is front → left → back → right → front. A dir other than 0 or 1
			// leaves direction unchanged.
			if(direction=="front"){
				direction = "left";
				return;
			}
			else if(direction=="left"){
				direction = "back";
				return;
			}
			else if(direction=="back"){
				direction = "right";
				return;
			}
			else if(direction=="right"){
				direction = "front";
				return;
			}
		}
		// Rotated CW;  model: (0,0) => (1,0)
		else if(dir==1){
			// Clockwise order is the reverse: front → right → back → left → front.
			if(direction=="front"){
				direction = "right";
				return;
			}
			else if(direction=="right"){
				direction = "back";
				return;
			}
			else if(direction=="back"){
				direction = "left";
				return;
			}
			else if(direction=="left"){
				direction = "front";
				return;
			}
		}
	}
}
