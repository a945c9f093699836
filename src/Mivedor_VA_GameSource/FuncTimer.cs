/*
 * Measures real time since Start was called; before any Start call, TimeResult gives the time
 * since startup.
 */
using UnityEngine;

public class FuncTimer{
	
	float _timer;

	public FuncTimer(){
		_timer = 0;
	}

	public void Start(){
		_timer = Time.realtimeSinceStartup;
	}

	public float TimeResult{ 
		get{
			return Time.realtimeSinceStartup - _timer; 
		}
	}

	public void DebugLog(string name){
		Debug.Log(this + "(" + name + ") :: Time: " + TimeResult);
	}
	
}
