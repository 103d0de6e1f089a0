using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace libCgfx
{
	/// <summary>
	/// Reads a CGFX file (the 3DS graphics container, layout in cgfx-format.md): its models with their
	/// meshes, materials and skeletons, and its image textures. Every pointer in the file is
	/// self-relative.
	/// </summary>
	public class Cgfx
	{
		private readonly byte[] data;
		private readonly Action<string, int, int> printMessage;

		public Model[] Models { get; }

		/// <summary>The image textures by name, the key that materials use.</summary>
		public Dictionary<string, Texture> Textures { get; } = new Dictionary<string, Texture>();

		/// <summary>
		/// Reads the file. printMessage(message, indent, level) gets the counts at level 0, each model
		/// and texture at level 1, and each mesh and bone at level 2. Throws InvalidDataException when
		/// the file lacks the CGFX magic.
		/// </summary>
		public Cgfx(string path, Action<string, int, int> printMessage)
		{
			data = File.ReadAllBytes(path);
			this.printMessage = printMessage;
			if (data.Length < 0x14 || Encoding.ASCII.GetString(data, 0, 4) != "CGFX")
				throw new InvalidDataException("Not a CGFX file: " + path);

			// The DATA block starts at the header size; its slot 0 holds the models, slot 1 the textures.
			var dataBlock = BitConverter.ToUInt16(data, 6);
			var models = Dict(dataBlock + 0x08).ToArray();
			var textures = Dict(dataBlock + 0x10).ToArray();
			printMessage(models.Length + " models, " + textures.Length + " textures", 0, 0);
			foreach (var (name, texture) in textures)
				ReadTexture(name, texture);
			Models = models.Select(m => ReadModel(m.Value)).ToArray();
		}

		private void ReadTexture(string name, int txob)
		{
			if (U32(txob) != 0x20000011)
			{
				printMessage("Texture '" + name + "' skipped: not an image texture", 2, 1);
				return;
			}
			var format = I32(txob + 0x34);
			var imageData = Ptr(txob + 0x38);
			var texture = new Texture(I32(txob + 0x1C), I32(txob + 0x18), format, data, Ptr(imageData + 0x0C));
			printMessage("Texture '" + name + "': " + texture.Width + " x " + texture.Height + ", " + Texture.FormatName(format), 2, 1);
			Textures[name] = texture;
		}

		private Model ReadModel(int cmdl)
		{
			var model = new Model
			{
				Name = Str(cmdl + 0x0C),
				Materials = Dict(cmdl + 0xBC).Select(m => ReadMaterial(m.Value)).ToArray(),
			};
			var skeletal = (U32(cmdl) & 0x80) != 0;
			printMessage("Model '" + model.Name + "': " + I32(cmdl + 0xB4) + " meshes, " + model.Materials.Length + " materials" + (skeletal ? ", skeletal" : ""), 2, 1);
			var shapes = List(cmdl + 0xC4);
			var meshNodes = Dict(cmdl + 0xCC).Select(n => n.Key).ToArray();
			model.Meshes = List(cmdl + 0xB4).Select(m => ReadMesh(m, shapes, meshNodes)).ToArray();
			if (skeletal)
				model.SkeletonSobj = ReadSkeleton(Ptr(cmdl + 0xE0));
			return model;
		}

		private Material ReadMaterial(int mtob)
		{
			// Texture mapper 0 normally points at a reference texture that names an image texture.
			var mapper = Ptr(mtob + 0x274);
			var texture = mapper == 0 ? 0 : Ptr(mapper + 0x08);
			return new Material
			{
				Name = Str(mtob + 0x0C),
				TextureName = texture == 0 ? "" : Str(texture + (U32(texture) == 0x20000004 ? 0x18 : 0x0C)),
			};
		}

		private Mesh ReadMesh(int sobj, int[] shapes, string[] meshNodes)
		{
			// The mesh-node name, else the key of its mesh-node entry, else the mesh's own name.
			var name = Str(sobj + 0x70);
			var node = BitConverter.ToInt16(data, sobj + 0x26);
			if (name == "")
				name = node >= 0 && node < meshNodes.Length ? meshNodes[node] : Str(sobj + 0x0C);
			var shape = shapes[I32(sobj + 0x18)];
			var mesh = new Mesh { Name = name, MaterialIndex = I32(sobj + 0x1C), Faces = ReadFaces(shape) };
			ReadVertices(mesh, shape);
			printMessage("Mesh '" + name + "': " + mesh.Vertices.Length + " vertices, " + mesh.Faces.Length + " indices", 4, 2);
			return mesh;
		}

		private void ReadVertices(Mesh mesh, int shape)
		{
			var positionOffset = Vec3(shape + 0x20);
			var buffers = List(shape + 0x38);
			var vertices = new Vertex[buffers.Where(b => U32(b) == 0x40000002).Select(b => I32(b + 0x14) / I32(b + 0x24)).DefaultIfEmpty(0).Max()];
			var usages = new HashSet<int>();
			void Fill(int usage, Func<int, float[]> valueOf)
			{
				usages.Add(usage);
				for (var v = 0; v < vertices.Length; v++)
					vertices[v].Set(usage, valueOf(v), positionOffset);
			}

			foreach (var buffer in buffers)
			{
				if (U32(buffer) == 0x40000002)
				{
					// Interleaved: each attribute at its offset inside every stride-sized vertex.
					var raw = Ptr(buffer + 0x18);
					var stride = I32(buffer + 0x24);
					foreach (var a in List(buffer + 0x28))
						Fill(I32(a + 0x04), v => Components(raw + v * stride + I32(a + 0x30), I32(a + 0x24), I32(a + 0x28), F32(a + 0x2C)));
				}
				else if (U32(buffer) == 0x80000000)
				{
					// Fixed: one value, stored as floats, for every vertex.
					var values = new float[4];
					for (var i = 0; i < I32(buffer + 0x18); i++)
						values[i] = F32(Ptr(buffer + 0x1C) + 4 * i);
					Fill(I32(buffer + 0x04), v => values);
				}
			}
			mesh.Vertices = vertices;
			mesh.HasNormals = usages.Contains(1);
			mesh.HasColor0 = usages.Contains(3);
			mesh.HasUv0 = usages.Contains(4);
			mesh.HasUv1 = usages.Contains(5);
		}

		/// <summary>Raw components of a GL type times scale; components past count are 0.</summary>
		private float[] Components(int at, int type, int count, float scale)
		{
			var values = new float[4];
			for (var i = 0; i < count; i++)
			{
				values[i] = scale * type switch
				{
					0x1400 => (sbyte)data[at + i],
					0x1401 => data[at + i],
					0x1402 => BitConverter.ToInt16(data, at + 2 * i),
					_ => F32(at + 4 * i),
				};
			}
			return values;
		}

		/// <summary>The indices of every face descriptor of every sub-mesh, u8 or u16 (0x1403).</summary>
		private int[] ReadFaces(int shape)
		{
			var faces = new List<int>();
			foreach (var subMesh in List(shape + 0x2C))
				foreach (var face in List(subMesh + 0x0C))
					foreach (var descriptor in List(face))
					{
						var wide = U32(descriptor) == 0x1403;
						var indices = Ptr(descriptor + 0x0C);
						for (var i = 0; i < I32(descriptor + 0x08); i += wide ? 2 : 1)
							faces.Add(wide ? BitConverter.ToUInt16(data, indices + i) : data[indices + i]);
					}
			return faces.ToArray();
		}

		private Skeleton ReadSkeleton(int sobj)
		{
			var records = Dict(sobj + 0x18).ToArray();
			var bones = records.Select(r => new Bone
			{
				JointId = I32(r.Value + 0x08),
				Scale = Vec3(r.Value + 0x20),
				Rotation = Vec3(r.Value + 0x2C),
				Translation = Vec3(r.Value + 0x38),
			}).ToArray();
			for (var i = 0; i < bones.Length; i++)
			{
				var parentRecord = Ptr(records[i].Value + 0x10);
				var parent = Array.FindIndex(records, r => r.Value == parentRecord);
				bones[i].Parent = parent < 0 ? null : bones[parent];
				printMessage("Bone '" + records[i].Key + "': joint " + bones[i].JointId + ", parent " + (parent < 0 ? "none" : records[parent].Key), 4, 2);
			}
			return new Skeleton { Bones = bones };
		}

		private int I32(int at) => BitConverter.ToInt32(data, at);

		private uint U32(int at) => BitConverter.ToUInt32(data, at);

		private float F32(int at) => BitConverter.ToSingle(data, at);

		private Vector3 Vec3(int at) => new Vector3(F32(at), F32(at + 4), F32(at + 8));

		/// <summary>The target of the self-relative pointer stored at `at`; 0 for null.</summary>
		private int Ptr(int at) => I32(at) == 0 ? 0 : at + I32(at);

		private string Str(int at)
		{
			var start = Ptr(at);
			return start == 0 ? "" : Encoding.UTF8.GetString(data, start, Array.IndexOf(data, (byte)0, start) - start);
		}

		/// <summary>A list: a count, then a pointer to that many self-relative pointers.</summary>
		private int[] List(int at) => Enumerable.Range(0, I32(at)).Select(i => Ptr(Ptr(at + 4) + 4 * i)).ToArray();

		/// <summary>A dict: a count, then a pointer to a DICT whose entries follow its root node.</summary>
		private IEnumerable<(string Key, int Value)> Dict(int at) =>
			Enumerable.Range(0, I32(at)).Select(i => Ptr(at + 4) + 0x1C + 0x10 * i).Select(node => (Str(node + 0x08), Ptr(node + 0x0C)));
	}
}
