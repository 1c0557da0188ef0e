/*
 * Buffers one int per frame for an unbroken run of frames starting at frameStart; Add appends only
 * the next frame, and Handle consumes frames from the front.
 */
using System;
using UnityEngine;

public class FramesInts {
	#region Init
	public FramesInts() {
		values = new int[MAX];
		frameStart = -1;
		length = 0;
	}
	#endregion
	
	#region Query
	public int Count { get { return length; } }
	#endregion
	
	#region Update
	
	/// <summary>
	/// Stops at the first frame the handler rejects and keeps that frame: with start 10, length 5
	/// and false on frame 12, frames 10 and 11 go, leaving start 12 and length 3, shifted to index
	/// 0.
	/// </summary>
	public void Handle( Func<int,int,bool> handle ) {
		int n;
		for( n=0; n<length; n++ ) {
			if( ! handle( frameStart + n, values[n] ) )
				break;
		}
		length -= n;
		frameStart += n;
		for( int i=0; i<length; i++ )
			values[i] = values[n++];
	}
	
	public void Add( int frame, int value ) {
		if( length > 0 ) {
			string err = null;
			if( frame < frameStart )
				err = "FramesInts: Can't insert earlier frame (" + frame + " while start=" + frameStart + " l=" + length + ")";
			if( frame < frameStart + length )
				return;
			if( frame > frameStart + length )
				err = "FramesInts: Can't add frame with gap (" + frame + " while start=" + frameStart + " l=" + length + ")";
			if( length == MAX )
				err = "FramesInts: buffer overflow";
			if( err != null ) {
				Debug.LogError( err );
				return;
			}
		} else
			frameStart = frame;
			
		values[ length++ ] = value;
	}

	public void Clear() {
		length = 0;
	}
	
	#endregion
	
	#region Private
	
	int frameStart;
	int[] values;
	int /*index*/ length;
	const int MAX = 200;
	#endregion
}
