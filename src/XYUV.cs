/*
 * Pairs a 2D position with a texture coordinate, where hashing and equality use only the position.
 */
using System;
using UnityEngine;

public class XYUV : IEquatable<XYUV>
{
	public Vector2 xy;
	public Vector2 uv;
	
	public XYUV( ref Vector2 pt, ref Vector2 uv )
	{
		this.xy = pt;
		this.uv = uv;
	}
	
	public XYUV( ref Vector2 pt )
	{
		this.xy = pt;
	}
	
	#region implemented abstract members of System.Object
	public override int GetHashCode ()
	{
		return xy.GetHashCode() ;
	}
	public override bool Equals (object obj)
	{
		return Equals(obj as XYUV) ;
	}
	#endregion
	
	#region IEquatable implementation
	public bool Equals (XYUV obj)
	{
		if ( obj==null )
			return false ;
		// Two instances at the same xy count as equal even when their uv values differ.
		return obj.xy == this.xy ;
	}
	#endregion
}
