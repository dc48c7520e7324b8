/*
 * Exception carrying a GameLift error and the name of the action that produced it; ToString prints
 * the action, then the error on the next line.
 */
using System;
using Snart;
using Aws.GameLift;


namespace FIX.Zendano {
	public class GameLiftErrorException : Exception {
		public readonly string Action;
		public readonly GameLiftError Error;

		public GameLiftErrorException(string action, Aws.GameLift.GameLiftError error) {
			RuntimeAssert.NotNull(action);
			RuntimeAssert.NotNull(error);

			Action = action;
			Error = error;
		}

		public override string ToString() {
			return Action + " returned error:" + Environment.NewLine +  Error.ToString();
		}
	}
}
