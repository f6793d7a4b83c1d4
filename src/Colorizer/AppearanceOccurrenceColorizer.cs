/*
 * Gives each group of Inventor occurrences an appearance whose diffuse color matches the group's
 * color. The assembly and the template asset come from the first occurrence of the first set, so
 * every set is applied within that one assembly. For each color, an asset is looked up by an RGB
 * key string. If the lookup throws, the asset is created by duplicating the assembly's first
 * appearance asset and recoloring it. The asset is then assigned to each occurrence in the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
    class AppearanceOccurrenceColorizer : ColorizerComponent, IOccurrenceColorizer
    {
        public void Apply(IEnumerable<IColorSet> colorSets)
        {
            if (!colorSets.Any())
            {
                return;
            }
            if((colorSets.FirstOrDefault()?.Occurrences.FirstOrDefault()) is not ComponentOccurrence occ)
            {
                return;
            }
            if(occ.Parent.Document is not AssemblyDocument asmDoc)
            {
                return;
            }
            if (occ.Application is not Inventor.Application invApp)
            {
                return;
            }
            Asset templateDefaultAsset = asmDoc.AppearanceAssets[1];

            foreach (IColorSet colorSet in colorSets)
            {
                // Zero-padded channels give one key per color, e.g. (5,128,255) becomes
                // "[005,128,255]", so equal colors share one asset.
                string assetKey = $"[{colorSet.Color.Red:000},{colorSet.Color.Green:000},{colorSet.Color.Blue:000}]";

                Asset asset;
                try
                {
                    asset = asmDoc.Assets[assetKey];
                }
                catch
                {
                    // A lookup that throws is treated as "asset not yet created".
                    asset = templateDefaultAsset.Duplicate(assetKey) ;

                    ColorAssetValue colorAssetValue = asset["generic_diffuse"] as ColorAssetValue;

                    if (colorAssetValue == null)
                    {
                        // If the duplicate has no generic_diffuse color value, this set's
                        // occurrences are left unchanged.
                        continue;
                    }

                    colorAssetValue.Value = colorSet.Color;
                }
                foreach(var colorizeOcc in  colorSet.Occurrences)
                {
                    try
                    {
                        colorizeOcc.Appearance = asset;
                    } catch(System.Exception )
                    {
                        // If direct assignment throws, the asset is copied into the assembly
                        // document and the copy is assigned instead.
                        var copiedAsset = asset.CopyTo(asmDoc, Type.Missing);
                        colorizeOcc.Appearance = copiedAsset;
                    }

                }
            }
            
        }

        public override string ToString()
        {
            return "Change appearance";
        }
    }
}
