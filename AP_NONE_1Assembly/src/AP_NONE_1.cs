using taltaFen;
using VeltaLio;

namespace AP_NONE_1Assembly
{
    /// <summary>
    /// Authenticator with no fields or state: each hook only logs a level 1 start/end pair and
    /// returns a fixed result string.
    /// </summary>
    public class AP_NONE_1 : taltaFen.BaseAuthenticator
    {

	/// <summary>
	/// No fields exist, so there is no setup to do.
	/// </summary>
	public AP_NONE_1()
	{               
	}

	/// <summary>
	/// Called once by CSharpLib to allow you to do any initial container startup
	/// logic.
	/// </summary>
	/// 
	/// <returns>
	/// Return "success".
	/// </returns>
	/// 
	public override string AP_Init()
	{
	    DebugLogger.SLogLine(this, 1,  
		"Start AP_Init" );

	    DebugLogger.SLogLine(this, 1,  
		"End AP_Init" );

	    return "success";
	}

	/// <summary>
	/// Called once by CSharpLib before the container is going down to allow
	/// you to clean up.  This generally would only happen if your impl is
	/// imbedded inside a main CSharp container process.
	/// </summary>
	/// 
	/// <returns>
	/// Return "success" - shutdown successful.
	/// </returns>
	public override string AP_Shutdown()
	{
	    DebugLogger.SLogLine(this, 1,  
		"Start AP_Shutdown" );

	    DebugLogger.SLogLine(this, 1,  
		"End AP_Shutdown" );

	    return "success";
	}

	/// <summary>
	/// Called by CSharpLib to determine if the application is 'currently' able
	/// to process incoming calls.
	/// </summary>
	/// 
	/// <returns>
	/// Return "success" - application is ready and up and available.
	/// </returns>
	public override string AP_ConnStatus()
	{
	    DebugLogger.SLogLine(this, 1,  
		"Start AP_ConnStatus" );

	    DebugLogger.SLogLine(this, 1,  
		"End AP_ConnStatus" );

	    return "success";
	}

	/// <summary>
	/// User login.  Note that this interface is usually implemented using 
	/// a provisional/commit approach, so that the authenticator's SAP_Login
	/// is often called immediately followed by a SAP_Commit of activation, 
	/// or SAP_Logout/SAP_Abort if not.
	/// </summary>
	/// <returns>
	/// Return "accept" - login successful.
	/// </returns>
	public override string AP_Login(string username, string password)
	{
	    DebugLogger.SLogLine(this, 1,  
		"Start AP_Login" );

	    DebugLogger.SLogLine(this, 2,  
		"username = " + username );

	    // The password value is never written; only a fixed mask follows the username at level 2.
	    DebugLogger.SLogLine(this, 2,  
		"password = ************" );

	    DebugLogger.SLogLine(this, 1,  
		"End AP_Login" );

	    // Every username and password is accepted without any check, and nothing is recorded, so a
	    // later logout or abort has nothing to undo.
	    return "accept";
	}

	/// <summary>
	/// Called when a session is terminated.
	/// </summary>
	/// 
	/// <returns>
	/// Return "success".
	/// </returns>
	public override string AP_Logout()
	{
	    DebugLogger.SLogLine(this, 1,  
		"Start AP_Logout" );

	    DebugLogger.SLogLine(this, 1,  
		"End AP_Logout" );

	    return "success";
	}

	/// <summary>
	/// When an activator abandons a session, this call allows the
	/// authenticator to undo any logic associated with the authentication
	/// session.  Null function just returns 'success'.
	/// </summary>
	/// 
	/// <returns>
	/// Return "success".
	/// </returns>
	public override string AP_Abort()
	{
	    DebugLogger.SLogLine(this, 1,  
		"Start AP_Abort" );

	    DebugLogger.SLogLine(this, 1,  
		"End AP_Abort" );

	    // Login recorded nothing, so there is nothing to roll back here.
	    return "success";
	}
    }
}
