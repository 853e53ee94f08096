/*
 * Base result for an SDK request: error code, error text and detail (empty by default), request
 * tag and raw JSON body.
 */
using System;
using WELVIVIK;
using SimpleJSON;
using UnityEngine;

namespace WELVIVIK
{
	public class NXPResult
	{
		public int errorCode;
		public String errorText = "";
		public String errorDetail = "";
		public NPRequestTypeTag requestTag;
		public JSONNode resultJson;
		
		public NXPResult()
		{
		}

		public NXPResult(JSONNode jsonNode)
		{
			this.resultJson = jsonNode;
		}
	}
}
