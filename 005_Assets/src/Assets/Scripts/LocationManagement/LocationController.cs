using System.Collections;
using CalraTo.LocationManagement.Models;
using UnityEngine;

namespace CalraTo.LocationManagement
{
	// This device has no location service: nothing starts and no location is given.
	public class LocationController : ILocationController
	{
		public IEnumerator StartLocationService()
		{
			Debug.Log("[LocationController]: Location service is not available.");
			yield break;
		}

		public bool CanGetLocation()
		{
			return false;
		}

		public LocationDto GetLocationDto()
		{
			return null;
		}

		public void StopLocationService()
		{
		}
	}
}
