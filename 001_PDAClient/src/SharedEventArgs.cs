/*
 * Two EventArgs types that each carry a single value set only in the constructor: a string in one,
 * a bool in the other.
 */
using System;

public class PendingCommandsEventArgs : EventArgs {
    
    string data;
    
    public PendingCommandsEventArgs(string data) {
        this.data = data;
    }

    public string Data {
        get {
            return data;
        }
    }
}

public class DeviceEventArgs : System.EventArgs {
    private bool data;

    public DeviceEventArgs(bool data) {
        this.data = data;
    }

    public bool Data {
        get {
            return data;
        }
    }

}
