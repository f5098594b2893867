/*
 * Runs external programs on a background worker thread. Callers queue an executable name and an
 * argument string under a lock, then signal the worker with the "execute" action and a completion
 * callback. DoAction takes the pair back off the queue in order, makes a bare name relative to the
 * install directory, and reports whether the process was created. The static instance is set only
 * when construction and thread start succeed.
 */
#define TRACE
using System;
using System.Threading;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using VeltaLio;
using soldeTec;
using taltaFen;
using ThruputAssembly;

namespace mivaRen {
	public class ExecuteAction {
		public static ExecuteAction SExecuteAction = null;
		//------------------------------------------------------

		ExecuteActionThread mWorkerThread;

		//------------------------------------------------------
		Queue	mExeParamQueue;
		
		object	mAsyncParamLock;
		
		//------------------------------------------------------
		public static ExecuteAction SMakeInstance(string iInstallDir) {
			ExecuteAction	l_ExecuteAction = null;
			// Any failure while building the object or starting its thread is rethrown wrapped in
			// AppExceptions, leaving SExecuteAction unchanged.
			try {	
				l_ExecuteAction = new ExecuteAction();
				l_ExecuteAction.mWorkerThread = new ExecuteActionThread(l_ExecuteAction);
				l_ExecuteAction.mWorkerThread.StartThread(ThreadPriority.BelowNormal);

			} catch (Exception e) {
				throw new AppExceptions("jalsaLor3App", "Failed to make Execute Action Object", e);
			}
			SExecuteAction	=	l_ExecuteAction;

			return l_ExecuteAction;
		}

		public ExecuteAction() {
			mAsyncParamLock = new Object();
			mExeParamQueue = new Queue();
		}
		public void Unload() {
			// Only clears the static reference; this code does not stop the worker thread.
			SExecuteAction	=	null;
		}

		//------------------------------------------------------
		protected void setAsyncParams(string iP1, string iP2) {
			lock (mAsyncParamLock) {
				// Both values go in under one lock so another caller's pair cannot land between
				// them.
				mExeParamQueue.Enqueue(iP1);
				mExeParamQueue.Enqueue(iP2);
			}
		}
		protected void setAsyncParams(string iP1) {
			// Queues an empty second value so entries stay in pairs for the two reads in DoAction.
			setAsyncParams(iP1, "");
		}

		//------------------------------------------------------
		protected string getAsyncParams(int iID) {
			lock (mAsyncParamLock) {
				// IDs 1 and 2 both dequeue the next entry, so correctness depends on calling 1
				// then 2 for each pair; any other ID returns null without dequeuing.
				switch (iID) {
					case 1:
						return	mExeParamQueue.Dequeue() as string;
					case 2:
						return	mExeParamQueue.Dequeue() as string;
					default:
						return	null;
				}
			}
		}

		//------------------------------------------------------
		public void DoExecuteAction(NotifyCompletion iNotify, string iExe, string iParam) {
			setAsyncParams(iExe, iParam);
			mWorkerThread.SetAction("execute", iNotify);
		}

		public bool DoAction(string iAction) {
			DebugLogger.SLogLine(this, 1, "DoAction start:" + iAction.ToString());

			bool l_bDone = false;
			if (iAction == "execute") {
				string	lExeName = getAsyncParams(1);
				string	lExeParams = getAsyncParams(2);
				// A name with no backslash, such as "tool.exe", is joined to the install
				// directory.
				if (lExeName.IndexOf("\\") < 0) {
					lExeName = FileHelpers.AppendPath(AppHelpers.GetInstallDir(), lExeName);
				}
				l_bDone	=	Win32.CSharpCreateProcess(lExeName, lExeParams);
			}

			DebugLogger.SLogLine(this, 1, "DoAction end:" + iAction.ToString());

			// False for any action other than "execute"; otherwise whatever the process-creation
			// call reported.
			return l_bDone;
		}


	}

}
