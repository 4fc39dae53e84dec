/*
 * Exception that carries which upgrade precondition was missing; it passes no message to the base
 * Exception.
 */
using System;
 
namespace Silhouette.DataAccess.Framework
{
	public class MissingUpgradePreconditionException : Exception
	{
		public MissingUpgradePrecondition MissingUpgradePrecondition { get; }
 
		public MissingUpgradePreconditionException(MissingUpgradePrecondition missingUpgradePrecondition)
		{
			MissingUpgradePrecondition = missingUpgradePrecondition;
		}
	}
}
