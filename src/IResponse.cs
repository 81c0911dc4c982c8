/*
 * Declares one parameterless save method that every implementer must provide.
 */
using UnityEngine;

public interface IResponse {	
	void save();
}
