/*
 * A development module that turns on ServerModule logging when registered, logs the server name
 * and user id when a connection opens, and unregisters itself on TerminateCall. It also holds test
 * coroutines and empty F9/F10 dev bindings.
 */
using Melvezo;
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using MT;
using MT.Common;
using MT.Model;

public class SelvirenDevModule : Module
{
    public class TerminateCall : MessageBase
    {
    }

    public class SomeMessage : MessageBase { }

	[Injection]
	ToyModule toyModule;

	[Injection]
	ServerModule serverModule;

	//----------------------------------------------------------------
	[Managed]
	Chore c;

    //----------------------------------------------------------------
	public override void OnRegistered()
	{

		serverModule.UseModuleLog = true;
	}

	public override void Update()
	{
	}

	public override void OnUnregistering()
	{
	}

	[Handler]
	void Handler(TerminateCall msg)
	{
		// Removes this module from GameSystem, so its handlers no longer receive messages.
		GameSystem.UnregisterModule(this);
	}

	[Handler]
	void Handler(ServerModule.Opened msg)
	{
		Debug.Log($"Connection opened: {serverModule.ServerName} / {serverModule.UserId}");
	}

	void Periodic()
	{
		// Logs a random value between 0.1 and 0.9.
		var f = UnityEngine.Random.Range(0.1f, 0.9f);
		Debug.Log($"SelvirenDevModule.Periodic(): {f}");
	}

	IEnumerator LogChore()
	{
		// Loops forever, logging once a second; it ends only when whatever runs it stops it.
		while (true)
		{
			yield return WaitFor.Seconds(1f);

			var f = UnityEngine.Random.Range(0.1f, 0.9f);
			Debug.Log($"SelvirenDevModule.Periodic(): {f}");
		}
	}

	IEnumerator TestChore()
	{
		yield return WaitFor.Seconds(1f);

		Debug.Log($"SelvirenDevModule.TestChore(): 1");

		// Each step waits for its dispatched message before logging the next number; dispatching
		// TerminateCall makes this module unregister itself through its handler.
		yield return Exitable.Dispatch(new SomeMessage());

		Debug.Log($"SelvirenDevModule.TestChore(): 2");

		yield return Exitable.Dispatch(new TerminateCall());

		Debug.Log($"SelvirenDevModule.TestChore(): 3");
	}

    //----------------------------------------------------------------
    [DevCommand("Selviren")]
    [KeyBind(KeyCode.F9)]
    IEnumerator KeyF9()
    {
        // F9 is bound but does nothing.
        yield break;
    }

    [DevCommand("Selviren")]
    [KeyBind(KeyCode.F10)]
    void KeyF10()
    {
    }
}
