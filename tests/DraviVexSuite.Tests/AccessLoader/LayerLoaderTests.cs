using System;
using System.Linq;
using System.Reflection;
using Galvoza.Core.Access;
using Galvoza.Core.AccessLoader;
using Xunit;

namespace DraviVexSuite.Tests.AccessLoader
{
	/// <summary>
	/// LayerLoader hands the router the access layers embedded in it, loaded from bytes, each with the IAccess
	/// class that AccRouter.RegisterAccessLayer instantiates.
	/// </summary>
	public class LayerLoaderTests
	{
		[Fact]
		public void EmbeddedLayersLoadWithTheirAccessClass()
		{
			Assembly[] layers = LayerLoader.AccessLayers;

			Assert.Contains(layers, a => a.GetName().Name == "Galvoza.MediaStream");
			Assert.DoesNotContain(layers, a => a.GetName().Name == "Galvoza.Daldalia");
			foreach (Assembly layer in layers)
			{
				// Loaded from bytes, not from the output folder.
				Assert.Equal(string.Empty, layer.Location);
				Type access = layer.GetTypes().First(t => typeof(IAccess).IsAssignableFrom(t) && !t.IsAbstract);
				using (IAccess instance = (IAccess)Activator.CreateInstance(access))
				{
					Assert.False(string.IsNullOrEmpty(instance.AccName));
				}
			}
			// A copy each time, so callers cannot replace the loader's entries.
			Assert.NotSame(layers, LayerLoader.AccessLayers);
		}
	}
}
