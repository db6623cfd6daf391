using System;
using System.Collections.Generic;

// Every Application.version that has run on this device, saved as XML by SaveHelper.
[Serializable]
public class PreviousVersions {

	public List<string> list = new List<string>();

	public PreviousVersions(){}

	// Copies the list, so changing the copy leaves the original as it was.
	public PreviousVersions(PreviousVersions other){
		if (other != null && other.list != null) list.AddRange(other.list);
	}
}
