using System.Runtime.InteropServices;

public class TBNativeBinding
    {
#if UNITY_IOS && !UNITY_EDITOR
    [DllImport ("__Internal")]
    private static extern void _loadViews();
    
    [DllImport ("__Internal")]
    private static extern void _unloadViews();
    
    [DllImport ("__Internal")]
    private static extern void _showTelvelixNews();
    
    [DllImport ("__Internal")]     
    private static extern void _showTelvelixNewsWithCallbackName(string callbackName);
    
    [DllImport ("__Internal")]
    private static extern void _hideTelvelixNews();
    
    [DllImport ("__Internal")]
    private static extern void _showForParents();
    
    [DllImport ("__Internal")]
    private static extern void _logEvent(string eventName);
    
    [DllImport ("__Internal")]
    private static extern void _logEventWithParameters(string eventName, string keyName, string keyValue);
    
    [DllImport ("__Internal")]
    private static extern void _logEventWithTwoParameters(string eventName, string keyName1, string keyValue1, string keyName2, string keyValue2);
    
    [DllImport ("__Internal")]
    private static extern void _canPresentRatingRequestToUser();

    [DllImport ("__Internal")]
    private static extern void _registerForRemoteNotificationsWithDeviceToken(byte[] tokenData, int length);

    [DllImport ("__Internal")]
    private static extern void _failToRegisterForRemoteNotificationsWithError(string errorString);

    [DllImport ("__Internal")]
    private static extern void _didReceiveRemoteNotification(string urlString);
#endif

    public static void LoadViews() {
#if UNITY_IOS && !UNITY_EDITOR
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
            UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
            _loadViews();
        }
#endif
    }

	public static void UnloadViews() {
#if UNITY_IOS && !UNITY_EDITOR
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
            UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
            _unloadViews();
        }
#endif
	}

    public static void ShowTelvelixNews() {
#if UNITY_IOS && !UNITY_EDITOR
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
            UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
            _showTelvelixNews();
        }
#endif
    }

    public static void ShowTelvelixNewsWithCallback(string gameObjectName) {
#if UNITY_IOS && !UNITY_EDITOR
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
            UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
			_showTelvelixNewsWithCallbackName(gameObjectName);
		}
#endif
	}

    public static void HideTelvelixNews() {
#if UNITY_IOS && !UNITY_EDITOR
		if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
			UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
			_hideTelvelixNews();
		}
#endif
	}

    public static void ShowForParents() {
#if UNITY_IOS && !UNITY_EDITOR
		if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
			UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
			_showForParents();
		}
#endif
	}

    public static void LogEvent(string eventName) {
#if UNITY_IOS && !UNITY_EDITOR
		if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
			UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
			_logEvent(eventName);
		}
#endif
	}

    public static void LogEventWithParameters(string eventName, string keyName, string keyValue) {
#if UNITY_IOS && !UNITY_EDITOR
		if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
			UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
			_logEventWithParameters(eventName, keyName, keyValue);
		}
#endif
	}

    public static void LogEventWithTwoParameters(string eventName, string keyName1, string keyValue1, string keyName2, string keyValue2) {
#if UNITY_IOS && !UNITY_EDITOR
		if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
			UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
			_logEventWithTwoParameters(eventName, keyName1, keyValue1, keyName2, keyValue2);
		}
#endif
	}
    
	public static void CanPresentRatingRequestToUser() {
#if UNITY_IOS && !UNITY_EDITOR
		if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
			UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
			_canPresentRatingRequestToUser();
		}
#endif
	}

    public static void RegisterForRemoteNotificationsWithDeviceToken(byte[] tokenData) {
#if UNITY_IOS && !UNITY_EDITOR
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
            UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
            _registerForRemoteNotificationsWithDeviceToken(tokenData, tokenData.Length);
        }
#endif
    }

    public static void FailToRegisterForRemoteNotificationsWithError(string errorString) {
#if UNITY_IOS && !UNITY_EDITOR
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
            UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
            _failToRegisterForRemoteNotificationsWithError(errorString);
        }
#endif
    }

    public static void DidReceiveRemoteNotification(string urlString) {
#if UNITY_IOS && !UNITY_EDITOR
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.OSXEditor &&
            UnityEngine.Application.platform != UnityEngine.RuntimePlatform.WindowsEditor) {
            _didReceiveRemoteNotification(urlString);
        }
#endif
    }
}
