using System;
using System.IO;
using System.Linq;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg.Optimizing;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;
using Xunit;

namespace Melnotro.Designer.PcbDrawing.Importers.Tests
{
	public class SvgIdDictionaryTests
	{
		[Fact]
		public void IdsAreNumberedPerBaseAndSkipRegisteredOnes()
		{
			var ids = new SvgIdDictionary();
			// Registering clip2 reserves that number, so generation skips it: clip1, then clip3.
			ids.RegisterAndEnsureUnique("clip2", out string registered);

			Assert.Equal("clip2", registered);
			Assert.Equal("clip1", ids.GetNextUnique("clip"));
			Assert.Equal("clip3", ids.GetNextUnique("clip"));
			// Numbering is kept per base, so pattern starts at 1.
			Assert.Equal("pattern1", ids.GetNextUnique("pattern"));
		}

		[Fact]
		public void ATakenIdIsNotRegisteredTwice()
		{
			var ids = new SvgIdDictionary();
			ids.RegisterAndEnsureUnique("layer1mask", out string first);
			ids.RegisterAndEnsureUnique("layer1mask", out string second);

			Assert.Equal("layer1mask", first);
			Assert.NotEqual(first, second);
			// The renamed id is registered too, so it is never handed out again.
			Assert.NotEqual(second, ids.GetNextUnique("layer1mask"));
		}
	}

	public class SvgFontFaceCacheTests : IDisposable
	{
		/// <summary>
		/// A fresh folder per instance keeps tests from sharing font files. Dispose deletes it
		/// recursively.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public SvgFontFaceCacheTests()
		{
			Directory.CreateDirectory(Path.Combine(folder, "other"));
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void AFamilyWithAFontFileIsEmbeddedUnderASafeUniqueName()
		{
			// The family is a path without an extension, and its font is family + ".ttf". The '+'
			// becomes '_' in the name.
			string family = Path.Combine(folder, "Pcb+Font");
			string otherFamily = Path.Combine(folder, "other", "Pcb+Font");
			File.WriteAllBytes(family + ".ttf", new byte[] { 1, 2, 3 });
			File.WriteAllBytes(otherFamily + ".ttf", new byte[] { 4, 5 });
			var fonts = new SvgFontFaceCache();

			SvgFontFace face = fonts.GetFontFace(family);
			SvgFontFace otherFace = fonts.GetFontFace(otherFamily);

			Assert.Equal("Pcb_Font", face.Name);
			Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), face.Base64Body);
			// The same file name in another folder gets the suffix _1 rather than a clash.
			Assert.Equal("Pcb_Font_1", otherFace.Name);
			// Repeated requests return the cached instance, not a new one.
			Assert.Same(face, fonts.GetFontFace(family));
		}

		[Fact]
		public void AFamilyWithoutAFontFileIsReferencedByName()
		{
			// This relies on there being no Txt.ttf relative to the working folder.
			SvgFontFace face = new SvgFontFaceCache().GetFontFace("Txt");

			Assert.Equal("Txt", face.Name);
			Assert.Null(face.Base64Body);
		}
	}

	public class MergeGroupsTests
	{
		[Fact]
		public void AdjacentGroupsMergeOnlyWithTheSameClipPathAndLayer()
		{
			var root = new SvgGroup(null);
			var clipped = new SvgGroup(null) { ClipPath = new SvgClipPath(null, "clip1") };
			var onLayer = new SvgGroup(null) { LayerIndex = "1" };
			var sameLayer = new SvgGroup(null) { LayerIndex = "1" };
			sameLayer.Children.Add(new SvgGroup(null));
			// The children are a plain group, a clipped one, and two layer-1 groups, the second of
			// which has a child.
			root.Children.AddRange(new[] { new SvgGroup(null), clipped, onLayer, sameLayer });

			MergeGroupsOptimization.Perform(root);

			// The plain and clipped groups stay apart, while the two layer-1 groups merge. Three
			// groups remain, and the survivor holds the one child.
			Assert.Equal(new[] { 0, 0, 1 }, root.Children.Select(group => ((SvgGroup)group).Children.Count));
			Assert.Same(clipped, root.Children[1]);
			// The first group of a merged pair is kept and takes the children of the second.
			Assert.Same(onLayer, root.Children[2]);
		}
	}
}
