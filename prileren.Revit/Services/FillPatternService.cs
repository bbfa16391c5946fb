/*
 * Lists the non-solid fill patterns of a document and creates a new pattern by rotating and
 * scaling every grid of an existing one.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace prileren.Revit.Services;

public class FillPatternService
{
    private readonly Document _doc;

    public FillPatternService(Document doc)
    {
        _doc = doc;
    }

    public List<FillPatternElement> GetAllPatterns()
    {
        return new FilteredElementCollector(_doc)
            .OfClass(typeof(FillPatternElement))
            .Cast<FillPatternElement>()
            .Where(f => !f.GetFillPattern().IsSolidFill) // Исключаем сплошные фоны
            .OrderBy(f => f.Name)
            .ToList();
    }

    public bool CreateModifiedPattern(FillPatternElement originalElement, string newName, 
        double scale, double angleDegrees, FillPatternTarget target, FillPatternHostOrientation orientation)
    {
        FillPattern originalPattern = originalElement.GetFillPattern();
        // The new pattern takes its target and host orientation from the caller, not from the
        // original.
        FillPattern newPattern = new FillPattern(newName, target, orientation);

        // For example, 90 degrees gives π/2 ≈ 1.5708 radians.
        double angleRadians = angleDegrees * (System.Math.PI / 180.0);
        
        var grids = originalPattern.GetFillGrids();
        var newGrids = new List<FillGrid>();

        foreach (var grid in grids)
        {
            // Применяем модификации к каждой линии решетки
            grid.Angle += angleRadians;
            grid.Offset *= scale;
            grid.Shift *= scale;
            // The origin is rotated about (0, 0) by the same angle and then scaled, so (1, 0) with
            // 90° and scale 2 becomes about (0, 2).
            grid.Origin = new UV((grid.Origin.U * System.Math.Cos(angleRadians) - grid.Origin.V * System.Math.Sin(angleRadians)) * scale,
                (grid.Origin.U * System.Math.Sin(angleRadians) + grid.Origin.V * System.Math.Cos(angleRadians)) * scale);
            
            var segments = grid.GetSegments();
            // Segments hold dash and gap lengths; a grid with none draws a continuous line, so
            // there is nothing to scale.
            if (segments != null && segments.Count > 0)
            {
                for (int i = 0; i < segments.Count; i++)
                {
                    segments[i] *= scale;
                }
                grid.SetSegments(segments);
            }
            
            newGrids.Add(grid);
        }

        newPattern.SetFillGrids(newGrids);

        // Only storing the pattern needs a transaction; if Create throws, the change is rolled
        // back and false is returned instead of the exception.
        using (Transaction trans = new Transaction(_doc, "bim-helper: Создание штриховки: " + newName))
        {
            trans.Start();
            try
            {
                // Сохраняем новую штриховку в проект
                FillPatternElement.Create(_doc, newPattern);
                trans.Commit();
                return true;
            }
            catch
            {
                trans.RollBack();
                return false;
            }
        }
    }
}
