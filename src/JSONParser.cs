/*
 * Wraps LitJson: Write turns JsonData into text, and Read parses text into JsonData.
 */
using UnityEngine;
using LitJson;

public class JSONParser
{
	public static string Write(JsonData data)
	{
		return data.ToJson();
	}

	public static JsonData Read(string strJson)
	{
		return JsonMapper.ToObject(strJson);
	}
}
