/*
 * Gives the app singleton typed references to shared managers, which other scripts reach through
 * DollyApp.Instance. Player is assigned at runtime and is not serialized.
 */
using System;
using Gvr.Internal;
using Syritro;
using JetBrains.Annotations;
using UnityEngine;
using Log = Syritro.Log;

public class DollyApp : App_Base<DollyApp>
{
	public MaterialManager         MaterialManager;
	public PermissionHandler       Permissions;
	[NonSerialized] public Player  Player;
	public SaveData                SaveData;
	public DollyGvrPointerInputModule InputModule;
	public GlobalEventHandler      GlobalEventHandler;
	
	[SerializeField] private Localization                                 _localization;
	public Localization Localization
	{
		get { return _localization; }
	}

	public NodeManager             NodeManager;
	public PlayerToolStack         ToolStack;

	/// <summary>
	/// Wraps the base overload and always passes true and false for its two flags.
	/// </summary>
	public void StartScene(string sceneName)
	{
		base.StartScene(sceneName, true, false);
	}
}
