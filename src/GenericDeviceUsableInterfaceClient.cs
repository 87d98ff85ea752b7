/*
 * Client for devices that open a named UI window. The window is found at Start on non-server
 * peers, opened when use starts and closed when use ends. On network destroy it is closed if still
 * in use, unless shutdown has started, this is the server, or no window was found.
 */
using UnityEngine;
using Assets.Scripts.Core.UserInterface.Elements;
using System;

public class GenericDeviceUsableInterfaceClient : BaseUsableDeviceClient
{
    private IInteractionWindow _window;
    public string WindowName;
    public bool _isUsing;
    public void Start()
    {
        if (!uLink.Network.isServer)
        {
            // On server peers _window stays null, which OnNetDestroy checks before closing.
            _window = Singleton<UIReferenceTracker>.Instance.GetUiComponentByInterface<IInteractionWindow>(WindowName);
            
        }
    }

    public override void OnNetInstantiate()
    {
        _isUsing = false;
    }

    public override void OnStartUse()
    {
        // Passes this device's GameObject to the window.
        _window.Open(gameObject);
        _isUsing = true;
    }

    public override void OnEndUse()
    {
        _window.Close();
        _isUsing = false;
    }

    public void OnNetDestroy()
    {
        if (Environment.HasShutdownStarted)
        {
            return;
        }

        if (uLink.Network.isServer)
        {
            return;
        }

        if (_window == null)
        {
            return;
        }

        if (_isUsing)
        {
            _window.Close();
        }
    }
}
