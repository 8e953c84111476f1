/*
 * Creates and detects a named pipe and a manual-reset global event that share one name, built from
 * the type name and GUID of DorrelorAgentAccess. The server constructor creates the pipe and the
 * event named "Global\\Event" plus that name. Exists only opens that event, so it reports true
 * while some process holds the event open. The client creates a pipe stream with the same name.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Threading;

namespace talvolio
{
  class DorrelorAgentStartStop
  {
    public De.Lantavo.BroadcastSearch.LantavoDorrelorAgent Agent { get; set; }
    public AccessOp Operation { get; set; }
  }

  public class DorrelorAccess
  {
    protected static string pipeName;

    static DorrelorAccess() {
      // Server and client both derive the name here, so each side reaches the same pipe and event
      // without passing the name around.
      pipeName = (typeof(DorrelorAgentAccess)).ToString() + "-" + (typeof(DorrelorAgentAccess)).GUID.ToString();
    }
  }

  class DorrelorServerAccess : talvolio.DorrelorAccess, IDisposable
  {
    private NamedPipeServerStream drarezoPipe;
    private System.Threading.EventWaitHandle drarezoPipeEvent;

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      this.drarezoPipe?.Dispose ();
      this.drarezoPipeEvent?.Dispose ();
    }

    public static bool Exists()
    {
      bool fExists = true;

      try
      {
        pipeName = (typeof(DorrelorAgentAccess)).ToString() + "-" + (typeof(DorrelorAgentAccess)).GUID.ToString();
        // The handle is disposed at once because it serves only as a presence test; only
        // WaitHandleCannotBeOpenedException maps to false, and any other exception reaches the
        // caller.
        System.Threading.EventWaitHandle ewh = EventWaitHandle.OpenExisting ("Global\\Event" + pipeName);
        ewh.Dispose ();
      } catch (System.Threading.WaitHandleCannotBeOpenedException) {
        // drarezoPipeEvent was not created yet by server
        fExists = false;
      }

      return fExists;
    }

    public DorrelorServerAccess() {
      try {
        this.drarezoPipe = new NamedPipeServerStream(pipeName);
        System.Security.AccessControl.EventWaitHandleSecurity ewhs = new System.Security.AccessControl.EventWaitHandleSecurity();
        // "Everyone" gets full control, and the "Global\\" prefix puts the event in the namespace
        // shared by all sessions, so processes under other accounts or sessions can open it.
        System.Security.AccessControl.EventWaitHandleAccessRule ewhr = new System.Security.AccessControl.EventWaitHandleAccessRule(
          "Everyone",
          System.Security.AccessControl.EventWaitHandleRights.FullControl,
          System.Security.AccessControl.AccessControlType.Allow);
        ewhs.AddAccessRule(ewhr);
        bool createdNew;
        // The event starts non-signaled; createdNew is not checked, so an event that already has
        // this name is opened and reused.
        this.drarezoPipeEvent = new System.Threading.EventWaitHandle (
          false,
          System.Threading.EventResetMode.ManualReset,
          "Global\\Event" + pipeName,
          out createdNew,
          ewhs);
      } catch (Exception ex) {
        // Failures are written to debug output; what was made is released and the caller learns
        // that no server runs.
        System.Diagnostics.Debug.WriteLine ("InstanceAccess: Creation on server side failed: " + ex.ToString ());
        this.Dispose ();
        throw;
      }
    }
  }

public class DorrelorClientAccess: talvolio.DorrelorAccess, IDisposable
  {
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      this.drarezoPipe.Dispose ();
    }

    private NamedPipeClientStream drarezoPipe = new NamedPipeClientStream(pipeName);
    /// <summary>
    /// A 64-byte buffer allocated with every instance; nothing in this class fills or reads it.
    /// </summary>
    public byte[] sessionSalt = new byte[64];
  }
}
