/*
 * Polls a pending command's outcome at a fixed interval until it succeeds, is cancelled or runs
 * out of time. Wait marks the command "Processing" in PendingCommands and then calls
 * OnCommandConfirmed on each cycle. OnCommandConfirmed checks PendingCommands flags and the
 * expected response file. While that file keeps growing, it asks Wait to extend the deadline.
 * Success raises CommandConfirmed, and any other outcome raises TimerExceeded. Errors are passed
 * to IXTALIA.ExceptionHandler instead of being thrown.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using TortaVio;
using PDAClient;

public class Pause : IDisposable 
{
  DateTime   beginTime;
  DateTime   endTime;
  DateTime   curTime;
  Double     m_limit;
  int        m_cycle;
  Boolean    m_flagHourGlass;
  string     m_command;
  string     m_param;

  public delegate void CommandConfirmedHandler(PendingCommands.cmdResults b, string command, string param);
  public delegate void TimerEventHandler(string command);

  public void TraceWr(string str)
  {
  }

  public event CommandConfirmedHandler CommandConfirmed;
  /// <summary>
  /// The text before the first '|' chooses the case. SENDDATAFILE succeeds only once
  /// PendingCommands.sendDataFileFlag is set. QUERY, HHTCOMMAND and SYNCHRONIZE check the response
  /// file. Every other path, including an exception, returns cmdFail.
  /// </summary>
  public PendingCommands.cmdResults OnCommandConfirmed(PendingCommands.cmdResults b, string command, string param)
  {
    FileInfo    fInfoCurr;
    string[]    cmdParse;

    try
    {
      cmdParse = command.Split('|');

      // Any first segment containing SENDDATAFILE, such as "XSENDDATAFILE", goes to that case.
      // Other first segments must match a label exactly.
      switch(cmdParse[0].IndexOf("SENDDATAFILE") != -1 ? "SENDDATAFILE" : cmdParse[0])
      {
        case "SENDDATAFILE":
          if (PendingCommands.sendDataFileFlag)
            return PendingCommands.cmdResults.cmdSuccess;
          break;      
        case "QUERY":
        case "HHTCOMMAND":
        case "SYNCHRONIZE":
        	if (PendingCommands.fileName != "" && File.Exists(PendingCommands.fileName))
        	{
        	  fInfoCurr = new FileInfo(PendingCommands.fileName);
        	  // The file counts as complete only when its length equals the expected size exactly.
        	  if ( fInfoCurr.Length == (long)PendingCommands.fileSize)
        	  {
        	  	if (cmdParse[0] == "HHTCOMMAND")
              {
                try 
  		          {
   		          	// A failure to create the folder is ignored, and the copy is still attempted.
   		          	Directory.CreateDirectory("\\Application\\IXTALIA\\");
                }
                catch(System.Exception)
                {
                }
                
        	  		  // The whole fileName is appended to the folder path and any existing copy is
        	  		  // overwritten. The source file is deleted only after the copy returns.
        	  		  File.Copy (PendingCommands.fileName, "\\Application\\IXTALIA\\" + PendingCommands.fileName, true);
        	  	  File.Delete (PendingCommands.fileName);
        	    }

        	  	return PendingCommands.cmdResults.cmdSuccess;
      	    }

      	    // On the first sighting of an incomplete file, a snapshot is stored and cmdAddTime
      	    // tells Wait to extend its deadline.
      	    if (saveInfo == null)
      	    {
      	  	  saveInfo = fInfoCurr;
      	  	  return PendingCommands.cmdResults.cmdAddTime;
      	    }

      	    // Growth earns more time. For example, with an expected size of 1000, lengths of 400
      	    // and then 700 each return cmdAddTime, while 700 seen again falls through to cmdFail.
      	    if (fInfoCurr.Length > saveInfo.Length)
   		      {
      	  	  saveInfo = fInfoCurr;
      	  	  return PendingCommands.cmdResults.cmdAddTime;
      	    }
      	  }
          break;      
    	}
    }
    catch(Exception ex)
    {
      IXTALIA.ExceptionHandler(ex, "Pause.OnCommandConfirmed");
    }
  	return PendingCommands.cmdResults.cmdFail;
  }    
  /// <summary>
  /// Snapshot of the last file seen. It persists across polls of this instance, so growth is
  /// measured against the previous cycle.
  /// </summary>
  private FileInfo saveInfo = null;

  public event TimerEventHandler TimerExceeded;
  public void OnTimerExceeded(string command)
  {
    try
    {
      if (TimerExceeded != null)
        TimerExceeded(command);
    }
    catch(Exception ex)
    {
      IXTALIA.ExceptionHandler(ex, "Pause.OnTimerExceeded");
    }
  }


  /// <summary>
  /// Only stores the settings; no polling starts until Wait is called.
  /// </summary>
  public Pause(double timeWait, int timeCheck, bool flagHourGlass, string command, string param)
  {
    try
    {
      m_limit   = timeWait;   // Time in seconds
      m_cycle   = timeCheck;  // Time to check for the response in milliseconds
      m_flagHourGlass = flagHourGlass;
      m_command   = command;
      m_param   = param;
    }
    catch(Exception ex)
    {
      IXTALIA.ExceptionHandler(ex, "Pause.Pause");
    }
  }

  /// <summary>
  /// Blocks the calling thread, sleeping between polls.
  /// </summary>
  public void Wait()
  {
    try
    {
      beginTime = new DateTime();
      endTime = new DateTime();
      curTime = new DateTime();

      if (m_flagHourGlass)
      {
        HourGlass(true);
      }
      beginTime = DateTime.Now;
      endTime = beginTime;
      // endTime is pushed forward by cmdAddTime, and the loop gives up once the clock passes it,
      // unless success, cancel or ProcessCommands going false ends it first.
      endTime = endTime.AddSeconds(m_limit);
      PendingCommands.cmdResults theResult = PendingCommands.cmdResults.cmdFail;

      PendingCommands.HashResultsAdd(m_command, "Processing");

      while (true)
      {
        // Cancellation is checked before the file on every cycle and yields cmdExit.
        if (Util.StopCancel || Util.StopCancelRequested)
        {
          theResult = PendingCommands.cmdResults.cmdExit;
          break;
        }

        if (!PendingCommands.ProcessCommands)
        {
          theResult = PendingCommands.cmdResults.cmdFail;
          break;
        }

        theResult = OnCommandConfirmed(PendingCommands.cmdResults.cmdSuccess, m_command, m_param);
        if (theResult == PendingCommands.cmdResults.cmdSuccess)
          break;
        else if (theResult == PendingCommands.cmdResults.cmdAddTime)
          endTime = endTime.AddSeconds(m_limit);

        curTime = DateTime.Now;
        if (curTime > endTime)
        {
          theResult = PendingCommands.cmdResults.cmdFail;
          break;
        }

        Thread.Sleep(m_cycle);
      }

      if (m_flagHourGlass)
      {
        HourGlass(false);
      }
      
      // cmdExit and a timeout cmdFail both raise TimerExceeded. Only cmdSuccess raises
      // CommandConfirmed.
      if (theResult != PendingCommands.cmdResults.cmdSuccess)
      {
        if (TimerExceeded != null)
          OnTimerExceeded(m_command);
      }
      else
      {
        if(CommandConfirmed != null)
          CommandConfirmed(theResult, m_command, m_param);
      }
    }
    catch (Exception ex)
    {
      IXTALIA.ExceptionHandler(ex, "Pause.Wait");
    }
  }

  /// <summary>
  /// Sets Cursor.Current for the whole application rather than for a single control.
  /// </summary>
  public void HourGlass(bool curState)
  {
    try
    {
      if (curState)
        Cursor.Current = Cursors.WaitCursor;
      else
        Cursor.Current = Cursors.Default;
    }
    catch (Exception ex)
    {
      IXTALIA.ExceptionHandler(ex, "Pause.HourGlass");
    }
  }

  public virtual void Dispose()
  {
	}

}
