/*
 * Each command-line argument that names an existing file, other than .exe or .unity files, gets
 * its own child GameObject under the scene object "CGFX", with a CgfxLoader set to that file.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CgfxAutoLoader : MonoBehaviour
{
	// Use this for initialization
	void Start () {
		var cgfxParent = GameObject.Find("CGFX");
		
		var args = System.Environment.GetCommandLineArgs();
		
		var badExtensions = new List<string>() { ".exe", ".unity" };
		// The extension filter drops the player executable and scene paths that can appear among
		// the arguments.
		var cgfxFiles = args.Where(a => !badExtensions.Contains(Path.GetExtension(a)) && File.Exists(a)).ToArray();
		
		foreach (var file in cgfxFiles)
		{
			var child = new GameObject(file);
			child.transform.parent = cgfxParent.transform;
			var loader = child.AddComponent<CgfxLoader>();
			loader.CgfxFile = file;
		}
	}
}
