/*
 * Runs in edit mode and, on the first Update, reads a fixed file into a buffer, deserializes it as
 * TerrainData and logs its size. isLoaded is set even after an exception, so there is no retry
 * until it is cleared.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class LoadTerrainDataFromFile : MonoBehaviour {
	public bool isLoaded = false;

	void Start () {

	}
	
	void Update () {
		if (!isLoaded)
		{
			try
			{
				using (BinaryReader r = new BinaryReader(File.Open("c:\\rustmap.bin", FileMode.Open)))
				{
					var bw = new BinaryFormatter();
					var len = (int)r.BaseStream.Length;
					var bytes = new byte[len];
					int d = 2;
					// The read starts at buffer offset d, leaving the first d bytes zero; l is the
					// count actually read.
					int l = r.BaseStream.Read(bytes, d, len-d);
					Debug.Log("Read "+l+" bytes");
					bw.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
					var td = (TerrainData)bw.Deserialize(new MemoryStream(bytes));
					Debug.Log("Loaded "+td.size);
				}
			}
			catch (System.Exception e)
			{
				Debug.Log(e.Message + e.StackTrace);
			}
			isLoaded = true;
		}
	}
}
