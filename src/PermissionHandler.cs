/*
 * Requests Android runtime permissions through GvrPermissionsRequester. It asks only for those not
 * yet granted and offers wrappers for microphone and external-storage read.
 */
using System.Collections.Generic;
using UnityEngine;

public class PermissionHandler : MonoBehaviour
{
    private const string AndroidMicrophonePermission = "android.permission.RECORD_AUDIO";
    private const string AndroidReadStoragePermission = "android.permission.READ_EXTERNAL_STORAGE";

    private void Start()
    {
    }

	public void CheckPermissions(params string[] permissions)
	{
		var instance = GvrPermissionsRequester.Instance;
		var permissionsToRequest = new List<string>();

		foreach (var permission in permissions)
		{
			if (!instance.IsPermissionGranted(permission))
			{
				permissionsToRequest.Add(permission);
			}
		}

		// If every permission is already granted, or none is given, no request is made.
		if (permissionsToRequest.Count > 0)
		{
			// The status callback is empty, so the outcome is not reported back through this
			// class.
			instance.RequestPermissions(permissionsToRequest.ToArray(), statuses => { });
		}
	}

	public void CheckMicPermission()
	{
		CheckPermissions(AndroidMicrophonePermission);
	}

	public void CheckStoragePermission()
	{
		CheckPermissions(AndroidReadStoragePermission);
	}
}
