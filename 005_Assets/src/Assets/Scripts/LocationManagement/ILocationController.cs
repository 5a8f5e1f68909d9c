/*
 * Location service whose StartLocationService returns an IEnumerator, so it can run as a Unity
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using CalraTo.LocationManagement.Models;
using UnityEngine;

namespace CalraTo.LocationManagement 
{
	public interface ILocationController
	{		
		IEnumerator StartLocationService();
		bool CanGetLocation();
		LocationDto GetLocationDto();	
		void StopLocationService();		
	}
}
