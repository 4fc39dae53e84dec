/*
 * Exception type that carries only a message string and adds no other state.
 */
using System;
namespace PridaDex {
	public class MapiException : Exception {
		public MapiException(string error) : base(error) {
		}
	}
}
