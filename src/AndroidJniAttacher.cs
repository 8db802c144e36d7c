/*
 * Attaches the calling thread to the Java VM when it is not the given main thread, and on Dispose
 * detaches it only if this instance attached it.
 */
using System;
using System.Threading;
using UnityEngine;

public class AndroidJniAttacher : IDisposable
{
    private readonly bool _attached;

    public AndroidJniAttacher(Thread mainThread)
    {
        if (Thread.CurrentThread != mainThread)
        {
            AndroidJNI.AttachCurrentThread();
            _attached = true;
        }
    }

    public void Dispose()
    {
        if (_attached)
        {
            AndroidJNI.DetachCurrentThread();
        }
    }
}
