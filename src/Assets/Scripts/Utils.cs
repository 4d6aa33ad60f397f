/*
 * Helpers that find a component on a named child of an object, and turn raw bytes into a string.
 */
using UnityEngine;
using System;

public  static class Utils {

	public static T GetUI<T>(GameObject src, string name)
    {
        return src.transform.FindChild(name).GetComponent<T>();
    }

    public static string BytesToString(byte[] bytes)
    {
        // Packs two bytes into each char as a UTF-16 code unit, in machine byte order.
        char[] stringified = new char[bytes.Length / sizeof(char)];
        Buffer.BlockCopy(bytes, 0, stringified, 0, bytes.Length);
        return new string(stringified);
    }
}
