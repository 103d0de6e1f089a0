/*
 * Parses a CGFX file with libCgfx and builds a Unity hierarchy from it: a child GameObject for
 * each model, and under it a GameObject with MeshFilter and MeshRenderer for each mesh. Textures
 * are uploaded first and shared by name. Each model's materials are then appended to one Materials
 * list, and each mesh picks its material by an offset into that list. Load runs from Start when
 * AutoLoad is set. When UseFilterList is on, per-model block and allow lists can skip meshes.
 * Parser messages pass through PrintMessage into one log written after parsing.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using libCgfx;

public class CgfxLoader : MonoBehaviour
{
	/// <summary>
	/// Stores mesh parts for each model. This gets populated in Load()
	/// ordered in the same way as in CgfxObject.
	/// </summary>
	private Dictionary<int, List<UnityEngine.Mesh>> models;
	
	/// <summary>
	/// The cgfx file to load.
	/// </summary>
	public string CgfxFile;
	
	/// <summary>
	/// Whether to automatically load the CGFX file into the scene.
	/// </summary>
	public bool AutoLoad = true;
	
	/// <summary>
	/// Whether to skip meshes listed in badObjects and keep only meshes listed in goodObjects.
	/// </summary>
	public bool UseFilterList = false;
	
	/// <summary>
	/// Stores the Unity textures by filename.
	/// </summary>
	private Dictionary<string, Texture2D> textures;
	
	/// <summary>
	/// Stores the Cgfx texture structs by filename.
	/// this is so the alpha channel can be checked
	/// to figure out which material to apply.
	/// </summary>
	private Dictionary<string, libCgfx.Texture> cgfxTextures;
	
	/// <summary>
	/// Collection of materials in use.
	/// </summary>
	public List<UnityEngine.Material> Materials;
	
	/// <summary>
	/// Collection of textures in use.
	/// </summary>
	public List<Texture2D> TextureList;
	
	/// <summary>
	/// Debug log, used by set verbosity to print info to the console.
	/// </summary>
	private string _debugLog = string.Empty;
	
	/// <summary>
	/// Verbosity of debug messages.
	/// </summary>
	public int Verbosity = -1;
	
	/// <summary>
	/// Used to populate data from CGFX file.
	/// </summary>
	public Cgfx CgfxObject;

	// Use this for initialization
	void Start ()
	{
		if (AutoLoad)
		{
			Load();
		}
	}
	
	public void Load()
	{
		var filename = CgfxFile;
		
		// A name not found from the working directory is retried under Application.dataPath. The
		// exception reports that second path.
		if (!File.Exists(filename))
		{
			filename = Application.dataPath + "/" + filename;
			if (!File.Exists(filename))
			{
				throw new FileNotFoundException(
					"input file not found: '" + filename + "' in " +
					System.Environment.CurrentDirectory, filename);
			}
		}
		
		// PrintMessage is passed as the parser's message callback, and whatever it has appended to
		// _debugLog by then is logged on the next line.
		CgfxObject = new Cgfx(filename, PrintMessage);
		
		Debug.Log(_debugLog);
		
		// An early return here or below leaves models, textures, Materials and TextureList as they
		// were before this call (null on a first load), though CgfxObject is already replaced.
		if (CgfxObject.Models == null || CgfxObject.Models.Length == 0)
		{
			Debug.Log("No usable models.");
			return;
		}
		
		// Models can exist with no meshes in any of them; that case also stops before any texture
		// is built.
		if (!CgfxObject.Models.SelectMany(m => m.Meshes).Any())
		{
			Debug.Log("No usable meshes.");
			return;
		}
		
		// Every collection is replaced, so a repeated Load starts them empty, while GameObjects
		// from an earlier call stay in the scene.
		models = new Dictionary<int, List<UnityEngine.Mesh>>();
		textures = new Dictionary<string, Texture2D>();
		TextureList = new List<Texture2D>();
		cgfxTextures = new Dictionary<string, libCgfx.Texture>();
		Materials = new List<UnityEngine.Material>();
		
		foreach (var kv in CgfxObject.Textures)
		{
			// Pixel data is loaded raw as ARGB32 with no mipmaps, so it must hold at least
			// Width*Height*4 bytes, e.g. 2048 bytes for a 16×32 texture.
			var tex = new Texture2D(
				kv.Value.Width,
				kv.Value.Height,
				TextureFormat.ARGB32,
				false);
			
			tex.LoadRawTextureData(kv.Value.Data);
			tex.name = kv.Key;
			
			// Apply the texture.
			tex.Apply();
			
			// Both dictionaries use the same texture name as key, so a material can find the Unity
			// texture and the source alpha flag together.
			this.textures.Add(kv.Key, tex);
			this.cgfxTextures.Add(kv.Key, kv.Value);
			this.TextureList.Add(tex);
		}
		
		for (var modelIndex = 0; modelIndex < CgfxObject.Models.Length; modelIndex++)
		{
			var model = CgfxObject.Models[modelIndex];
			models.Add(modelIndex, new List<UnityEngine.Mesh>());
			// This is the index of this model's first material in the shared list, and
			// mesh.MaterialIndex counts from it. E.g. if model 0 added 3 materials, MaterialIndex
			// 2 in model 1 resolves to Materials[5].
			var firstMaterial = Materials.Count;
			
			foreach (var cgfxMaterial in model.Materials)
			{
				Texture2D myTexture = null;
				var materialType = "Standard Opaque";
				
				var texname = cgfxMaterial.TextureName;
				// A material with an empty or unknown texture name keeps the opaque template and
				// no texture. A texture with alpha switches it to the transparent template.
				if (!string.IsNullOrEmpty(texname) && cgfxTextures.ContainsKey(texname) && textures.ContainsKey(texname))
				{
					libCgfx.Texture cgfxTexture = cgfxTextures[texname];
					myTexture = textures[texname];
					
					if (cgfxTexture.HasAlpha)
					{
						materialType = "Standard Transparent";
					}
				}
				
				// The shader is taken from a scene object named after the material type, so
				// objects "Standard Opaque" and "Standard Transparent" with a MeshRenderer must
				// both exist.
				var shaderPrimitive = GameObject.Find(materialType);
				var shaderPrimitiveMeshRenderer = shaderPrimitive.GetComponent<MeshRenderer>();
				
				var mat = new UnityEngine.Material(shaderPrimitiveMeshRenderer.material.shader)
				{
					name = cgfxMaterial.Name
				};
				
				if (myTexture != null)
				{
					mat.mainTexture = myTexture;
				}
				
				// Each source material is added whether or not a mesh uses it, so the offset
				// arithmetic stays in step with the order of model.Materials.
				Materials.Add(mat);
			}
			
			var modelGameObject = new GameObject(model.Name);
			modelGameObject.transform.parent = this.transform;
			
			for (var meshIndex = 0; meshIndex < model.Meshes.Length; meshIndex++)
			{
				// With filtering on, a mesh is dropped if its model's block list names it, or if
				// its model has an allow list that leaves it out. Models in neither list pass
				// unfiltered.
				var mesh = model.Meshes[meshIndex];

				// Use filter.
				if (UseFilterList)
				{
					// Use filter to remove things.
					if (badObjects.ContainsKey(model.Name) && badObjects[model.Name].Contains(mesh.Name))
					{
						continue;
					}
					
					// Use filter to white list things.
					if (goodObjects.ContainsKey(model.Name) && !goodObjects[model.Name].Contains(mesh.Name))
					{
						continue;
					}
				}
				
				// The GameObject, filter and renderer are created before the index check below, so
				// a rejected mesh still leaves an empty object in the hierarchy.
				var meshGameObject = new GameObject(mesh.Name);
				meshGameObject.transform.parent = modelGameObject.transform;
				
				var meshFilter = meshGameObject.AddComponent<MeshFilter>();
				var meshRenderer = meshGameObject.AddComponent<MeshRenderer>();
				
				// Apply the correct material.
				meshRenderer.material = Materials[firstMaterial + mesh.MaterialIndex];
				
				// Calculate verticesCount.
				var verticesCount = mesh.Vertices.Length;
				
				Debug.Log("Shape '" + mesh.Name + "' (" + modelIndex + ":" + meshIndex + ") vertices: " + verticesCount);
				
				// Detect bad index.
				if (mesh.Faces.Max() >= verticesCount)
				{
					// Faces holds triangle vertex indices. With 100 vertices, any index of 100 or
					// more rejects the whole mesh, which Unity's triangle setter would otherwise
					// refuse.
					Debug.Log("Discovered index in mesh '" + mesh.Name + "' (" + modelIndex + ":" + meshIndex + ") referencing out of bounds vertex.");
					continue;
				}
				
				// Create the mesh vertex elements.
				var vertices = new Vector3[verticesCount];
				var uv = new Vector2[vertices.Length];
				var uv2 = new Vector2[vertices.Length];
				var normals = new Vector3[vertices.Length];
				var colors = new Color[vertices.Length];

				// Every attribute array is filled for every vertex, but the flags below decide
				// which ones are attached to the mesh.
				for (var i = 0; i < verticesCount; i++)
				{
					var vertex = mesh.Vertices[i];

					vertices[i] = new Vector3(vertex.X, vertex.Y, vertex.Z);
					uv[i] = new Vector2(vertex.U0, vertex.V0);
					uv2[i] = new Vector2(vertex.U1, vertex.V1);
					normals[i] = new Vector3(vertex.Nx, vertex.Ny, vertex.Nz);
					colors[i] = new Color(vertex.R, vertex.G, vertex.B, vertex.A);
				}

				// Description of the mesh.
				var newmesh = new UnityEngine.Mesh
				{
					name = mesh.Name,
					vertices = vertices,
					triangles = mesh.Faces,
				};
				
				if (mesh.HasUv0)
				{
					newmesh.uv = uv;
				}

				if (mesh.HasUv1)
				{
					newmesh.uv2 = uv2;
				}

				if (mesh.HasColor0)
				{
					 newmesh.colors = colors;
				}

				if (mesh.HasNormals)
				{
					newmesh.normals = normals;
				}
				else
				{
					// With no source normals, Unity derives them from the triangles.
					newmesh.RecalculateNormals();
				}				
				
				newmesh.RecalculateBounds();
				// Only meshes that were actually built are added, so a list position here can
				// differ from meshIndex once meshes are filtered or rejected.
				models[modelIndex].Add(newmesh);
				
				meshFilter.mesh = newmesh;
			}
		}
	}
	
	/// <summary>
	/// Objects that cause rendering problems.
	/// </summary>
	static Dictionary<string, string[]> badObjects = new Dictionary<string, string[]>()
	{
		{ "STGPV054_S001_ALL", new string[]
			{
				"grid",
				"pCylinder14",
				"pCylinder21",
				"polySurface95",
				"polySurface120",
				"polySurface121",
				"polySurface158",
				"polySurface185",
				"polySurface745",
				"polySurface747",
				"polySurface749",
				"polySurface849",
				"polySurface850",
				"polySurface851",
				"polySurface852",
				"polySurface853",
				"polySurface854",
				"polySurface855",
				"polySurface856",
				"polySurface857",
				"polySurface858",
				"polySurface860",
				"polySurface861",
				"polySurface862",
				"polySurface863",
				"polySurface864",
				"polySurface865",
				"polySurface866",
				"polySurface867",
				"polySurface868",
				"polySurface869",
				"polySurface870",
				"polySurface871",
				"polySurface872",
				"polySurface873",
				"polySurface874",
				"polySurface875",
				"polySurface876",
				"polySurface877",
				"polySurface878",
				"polySurface879",
				"polySurface880",
				"polySurface881",
				"polySurface882",
				"polySurface883",
				"polySurface884",
				"polySurface885",
				"polySurface886",
				"polySurface887",
				"polySurface888",
				"polySurface889",
				"polySurface890",
				"polySurface891",
			}
		},
		
		{ "STGPV054_S002_ALL", new string[]
			{
				"base4",
				"caomei",
				"cookieman_bright_20",
				"cookieman_bright_21",
				"cookieman_bright_22",
				"cookieman_bright_23",
				"cookieman_bright_24",
				"cookieman_bright_25",
				"cookieman_bright_26",
				"cookieman_bright_27",
				"cookieman_bright_29",
				"cookieman_dark_20",
				"cookieman_dark_21",
				"cookieman_dark_22",
				"cookieman_dark_23",
				"cookieman_dark_24",
				"cookieman_dark_25",
				"cookieman_dark_26",
				"cookieman_dark_27",
				"cookieman_dark_29",
				"pCylinder26",
				"pCylinder29",
				"polySurface73",
				"polySurface74",
				"polySurface75",
				"polySurface76",
				"polySurface77",
				"polySurface78",
				"polySurface79",
				"polySurface80",
				"polySurface81",
				"polySurface82",
				"polySurface83",
				"polySurface84",
				"polySurface85",
				"polySurface86",
				"polySurface87",
				"polySurface88",
				"polySurface89",
				"polySurface90",
				"polySurface91",
				"polySurface92",
				"polySurface93",
				"polySurface94",
				"polySurface739",
				"polySurface740",
				"polySurface756",
				"polySurface752",
				"polySurface760_1",
				"polySurface761",
				"polySurface762",
				"polySurface763",
				"polySurface764",
				"polySurface938",
				"polySurface939",
				"polySurface940",
				"polySurface941",
				"polySurface946",
				"polySurface948",
				"polySurface949",
				"test_polySurface60",
				"test_polySurface166",
				"pPlane4",
				"pPlane5",
				"pPlane6",
				"pPlane7",
				"pPlane8",
				"pPlane9",
				"pPlane10",
				"pPlane11",
				"pPlane12",
				"pPlane13",
				"pPlane14",
				"pPlane15",
				"pPlane16",
				"pPlane17",
				"pPlane18",
			}
		},
		
		{ "LUKB001_A", new string[]
			{
				"hand_dummy",
			}
		},
		
		{ "RINB001_A", new string[]
			{
				"hand_dummy",
				"handgrid",
				"nameplate",
			}
		},
		
		{ "MIKB001_A", new string[]
			{
				"hand_dummy",
			}
		},
		
		{ "GUMB001_A", new string[]
			{
				"hand_dummy",
			}
		},
	};
	
	
	/// <summary>
	/// Objects to keep when filtering.
	/// </summary>
	static Dictionary<string, string[]> goodObjects = new Dictionary<string, string[]>()
	{
		// Miku
		{ "MIKP001_A", new string[]
			{
				"head_org",
				"head_back",
				"cheek_001",
				"eye_017",
				"eyeline_002",
				"eyebrow_000",
			}
		},
		
		{ "MIKP002_MOUTH", new string[]
			{
				"mouth_010",
				"oral_010",
				"tooth_010",
			}
		},
		
		{ "MIKP003_HAND", new string[]
			{
				"te_009_l",
				"te_009_r",
				"object_009_l",
				"object_009_r",
			}
		},
		
		// Rin
		{ "RINP001_A", new string[]
			{
				"head_org",
				"head_back",
				"cheek_001",
				"eye_017",
				"eyebrow_006",
				"eyeline_005",
				"eyelash_005",
			}
		},
		
		{ "RINP002_MOUTH", new string[]
			{
				"mouth_003",
				"oral_003",
				"tooth_003",
			}
		},
		
		{ "RINP003_HAND", new string[]
			{
				"te_007_l",
				"te_007_r",
			}
		},
		
		// Luka
		{ "LUKP001_A", new string[]
			{
				"head_org",
				"head_back",
				"cheek_002",
				"eye_017",
				"eyeline_017",
				"eyebrow_015",
				"mask_001",
			}
		},
		
		{ "LUKP002_MOUTH", new string[]
			{
				"mouth_011",
				"oral_011",
				"tooth_011",
			}
		},
		
		{ "LUKP003_HAND", new string[]
			{
				"te_007_l",
				"te_007_r",
			}
		},
		
		// Gumi
		{ "GUMP001_A", new string[]
			{
				"head_org",
				"head_back",
				"cheek_001",
				"eye_004",
				"eyeline_004",
				"eyebrow_000",
			}
		},
		
		{ "GUMP002_MOUTH", new string[]
			{
				"mouth_007",
				"oral_007",
				"tooth_007",
			}
		},
		
		{ "GUMP003_HAND", new string[]
			{
				"te_007_l",
				"te_007_r",
			}
		},
	};
	
	public void Update()
	{
	}

	/// <summary>
	/// Same computation as the bone renderer: the bone's translation is transformed by its parent's
	/// matrix, or left as is for a root bone.
	/// </summary>
	public Vector3 GetPosition(Bone bone)
	{
		var parentMatrix = Microsoft.Xna.Framework.Matrix.Identity;
		var parent = bone.Parent;
		if (parent != null)
			parentMatrix = parent.GetMatrix();
		var translation = libCgfx.Util.Multiply(bone.Translation, parentMatrix);
		return new Vector3(translation.X, translation.Y, translation.Z);
	}
	
	/// <summary>
	/// Prints a message per verbosity settings.
	/// </summary>
	/// <param name='message'>
	/// The message to print.
	/// </param>
	/// <param name='indentLevel'>
	/// The number of spaces to pad the message.
	/// </param>
	/// <param name='verbosityLevel'>
	/// The verbosity level of the message.
	/// </param>
	public void PrintMessage(string message, int indentLevel, int verbosityLevel)
	{
		// A message is kept only when its level is at most Verbosity. With the default -1, only
		// levels of -1 or lower get through. E.g. Verbosity 1 keeps levels 1, 0 and below.
		if (Verbosity >= verbosityLevel)
		{
			// The indent is that many spaces, and each kept message becomes one CRLF-ended line.
			// The log only grows, and Load writes all of it.
			_debugLog += string.Empty.PadLeft(indentLevel, ' ') + message + "\r\n";
		}
	}
	
	/// <summary>
	/// Positions for each character.
	/// </summary>
	static readonly Vector3 mikuPos = new Vector3(0, 0, 4);
	/// <summary>
	/// The four characters sit 4 units from the origin, one on each side of the X and Z axes.
	/// </summary>
	static readonly Vector3 rinPos = new Vector3(-4, 0, 0);
	static readonly Vector3 lukaPos = new Vector3(4, 0, 0);
	static readonly Vector3 gumiPos = new Vector3(0, 0, -4);
	
	/// <summary>
	/// Positions of the objects by model name.
	/// </summary>
	static readonly Dictionary<string, Vector3> objectPositions = new Dictionary<string, Vector3>()
	{
		{ "MIKB001_A", mikuPos },
		{ "MIKH001_A", mikuPos },
		{ "MIKP001_A", mikuPos },
		{ "MIKP002_MOUTH", mikuPos },
		{ "MIKP003_HAND", mikuPos },

		{ "RINB001_A", rinPos },
		{ "RINH001_A", rinPos },
		{ "RINP001_A", rinPos },
		{ "RINP002_MOUTH", rinPos },
		{ "RINP003_HAND", rinPos },

		{ "LUKB001_A", lukaPos },
		{ "LUKH001_A", lukaPos },
		{ "LUKP001_A", lukaPos },
		{ "LUKP002_MOUTH", lukaPos },
		{ "LUKP003_HAND", lukaPos },

		{ "GUMB001_A", gumiPos },
		{ "GUMH001_A", gumiPos },
		{ "GUMP001_A", gumiPos },
		{ "GUMP002_MOUTH", gumiPos },
		{ "GUMP003_HAND", gumiPos },
	};
}
