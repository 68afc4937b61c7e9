/*
 * Can mark any kind of target and holds no data; the string argument is discarded.
 */
using System;

[AttributeUsage(System.AttributeTargets.All)]
public class FAttribute : System.Attribute 
{
	public FAttribute() { }

	public FAttribute (string respects) { }
}
