/*
 * Copies a room parameter's value onto finish elements that lie in that room, all inside one Revit
 * transaction. ExecuteTransfer first gathers the target rooms. For each category filter it then
 * takes the element instances whose type parameter text matches the filter value, and asks
 * FindRoomForElementSmart for the room that contains each one. That method finds the room by
 * probing points chosen according to the element's category. Progress and errors go to
 * FinishingLogger, and the caller always gets a status string rather than an exception.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using prileren.Core.Features.Finishing.Settings;

namespace prileren.Core.Features.Finishing.Services
{
    public static class ParameterValueHelper
    {
        /// <summary>
        /// Prefers the unit-formatted display string and falls back to the raw string. It returns
        /// null for a null parameter or when reading throws, so callers treat an unreadable value
        /// the same as an empty one.
        /// </summary>
        public static string SafeAsValueString(this Parameter p)
        {
            if (p == null) return null;
            try { return p.AsValueString() ?? p.AsString(); }
            catch { return null; }
        }
    }

    public class FinishTransferLogic
    {
        public string ExecuteTransfer(Document doc, FinishTransferSettings settings)
        {
            FinishingLogger.Log("Номер помещения", "Запуск инструмента...");
            
            try
            {
                int updatedCount = 0;
                
                List<Room> targetRoomsList = new List<Room>();
                // UseAllRooms takes every room in the document and ignores SelectedRoomIds.
                // Otherwise, ids that no longer resolve to a Room are dropped without notice.
                if (settings.UseAllRooms)
                {
                    targetRoomsList = new FilteredElementCollector(doc)
                        .OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().ToList();
                }
                else
                {
                    foreach (var id in settings.SelectedRoomIds)
                    {
                        if (doc.GetElement(id) is Room r) targetRoomsList.Add(r);
                    }
                }
                    
                // Checked before any transaction is opened, because FindRoomForElementSmart only
                // accepts rooms from this list and an empty list could never match.
                if (targetRoomsList.Count == 0) 
                {
                    FinishingLogger.Log("Номер помещения", "Отмена: Не найдено ни одного помещения.");
                    return "Не найдено ни одного помещения для работы!";
                }

                // All writes share one transaction. If any step throws, control leaves the using
                // block without Commit and the catch below reports the failure, so partial changes
                // are not kept.
                using (Transaction t = new Transaction(doc, "bim-helper: Передача параметров отделки"))
                {
                    t.Start();
                    
                    // Filters run in list order and independently. An element that matches two
                    // filters is written twice, and updatedCount counts writes rather than
                    // distinct elements.
                    foreach (var filter in settings.Filters)
                    {
                        var elements = new FilteredElementCollector(doc)
                            .OfCategory(filter.Category)
                            .WhereElementIsNotElementType()
                            .ToList();

                        foreach(var elem in elements) 
                        {
                            // Instances that have no type resolve to null here and are skipped.
                            ElementType elemType = doc.GetElement(elem.GetTypeId()) as ElementType;
                            if (elemType == null) continue;

                            Parameter typeParam = elemType.LookupParameter(filter.TypeParamName);
                            if (typeParam == null) continue;

                            string typeValue = typeParam.SafeAsValueString();
                            
                            // The comparison is on display text and ignores case, so a type value
                            // "ГОСТ" matches a TargetValue "гост". A null type value also matches
                            // a null TargetValue.
                            if (string.Equals(typeValue, filter.TargetValue, StringComparison.OrdinalIgnoreCase))
                            {
                                Room room = FindRoomForElementSmart(elem, targetRoomsList, doc);
                                
                                if (room != null)
                                {
                                    Parameter roomParam = room.LookupParameter(settings.RoomParamName);
                                    Parameter finishParam = elem.LookupParameter(settings.FinishParamName);
                                    
                                    // Elements are skipped silently, and not counted, when either
                                    // parameter is missing by name or the finish parameter is
                                    // read-only.
                                    if (roomParam != null && finishParam != null && !finishParam.IsReadOnly)
                                    {
                                        string roomValue = roomParam.SafeAsValueString();
                                        if (roomValue != null)
                                        {
                                            finishParam.Set(roomValue);
                                            updatedCount++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    t.Commit();
                }

                string resMsg = $"Готово! Обновлено элементов: {updatedCount}";
                FinishingLogger.Log("Номер помещения", resMsg);
                return resMsg;
            }
            catch (Exception ex)
            {
                // The full message and stack trace go to the log, while the user only sees a
                // generic notice pointing there.
                FinishingLogger.Log("Номер помещения", "ОШИБКА: " + ex.Message + "\n" + ex.StackTrace);
                return "Произошла ошибка при выполнении. См. логи.";
            }
        }

        /// <summary>
        /// Returns the first room from the given list that contains any probe point, trying points
        /// in the order they are generated, or null if none does.
        /// </summary>
        private Room FindRoomForElementSmart(Element element, List<Room> rooms, Document doc)
        {
            // Rooms are looked up in the phase of the active view when there is one; otherwise the
            // GetRoomAtPoint overload without a phase is used.
            Phase activePhase = null;
            if (doc.ActiveView != null)
            {
                Parameter phaseParam = doc.ActiveView.get_Parameter(BuiltInParameter.VIEW_PHASE);
                if (phaseParam != null)
                {
                    activePhase = doc.GetElement(phaseParam.AsElementId()) as Phase;
                }
            }

            List<XYZ> checkPoints = new List<XYZ>();
            var bbox = element.get_BoundingBox(null);
            // An element with no model bounding box cannot be located, so it gets no room.
            if (bbox == null) return null;

            XYZ centerPoint = (bbox.Min + bbox.Max) / 2.0;
            int catId = element.Category.Id.IntegerValue;

            if (catId == (int)BuiltInCategory.OST_Walls)
            {
                Wall wall = element as Wall;
                if (wall != null)
                {
                    LocationCurve lc = wall.Location as LocationCurve;
                    if (lc != null)
                    {
                        // Walls are probed at the middle of their location line and just beyond
                        // each face. For example, with Width 0.8 the offset is 0.4 + 0.1 = 0.5
                        // along Orientation on either side, and the midpoint itself is tried last.
                        XYZ midPt = lc.Curve.Evaluate(0.5, true);
                        XYZ dir = wall.Orientation;
                        double offset = wall.Width / 2.0 + 0.1; 
                        checkPoints.Add(midPt + dir * offset);
                        checkPoints.Add(midPt - dir * offset);
                        checkPoints.Add(midPt); 
                    }
                }
            }
            else if (catId == (int)BuiltInCategory.OST_Ceilings)
            {
                // Ceilings are probed below their bottom face at depths 1.0 and 3.0. Each depth is
                // tried at the centre and at 2.0 off it in ±X and ±Y, giving 5 positions × 2
                // depths = 10 points, with the centre first.
                double bottomZ = bbox.Min.Z;
                double step = 2.0; 
                XYZ[] relativePoints = new XYZ[] { 
                    new XYZ(0,0,0), new XYZ(step,0,0), new XYZ(-step,0,0), 
                    new XYZ(0,step,0), new XYZ(0,-step,0) 
                };

                foreach (var rp in relativePoints)
                {
                    checkPoints.Add(new XYZ(centerPoint.X + rp.X, centerPoint.Y + rp.Y, bottomZ - 1.0));
                    checkPoints.Add(new XYZ(centerPoint.X + rp.X, centerPoint.Y + rp.Y, bottomZ - 3.0));
                }
            }
            else if (catId == (int)BuiltInCategory.OST_Floors)
            {
                // Floors are probed above their top face at 1.0, 3.0 and 5.0 over the same five
                // positions, giving 15 points. Elements of any other category are probed only at
                // the bounding box centre.
                double topZ = bbox.Max.Z;
                double step = 2.0;
                XYZ[] relativePoints = new XYZ[] { 
                    new XYZ(0,0,0), new XYZ(step,0,0), new XYZ(-step,0,0), 
                    new XYZ(0,step,0), new XYZ(0,-step,0) 
                };

                foreach (var rp in relativePoints)
                {
                    checkPoints.Add(new XYZ(centerPoint.X + rp.X, centerPoint.Y + rp.Y, topZ + 1.0));
                    checkPoints.Add(new XYZ(centerPoint.X + rp.X, centerPoint.Y + rp.Y, topZ + 3.0));
                    checkPoints.Add(new XYZ(centerPoint.X + rp.X, centerPoint.Y + rp.Y, topZ + 5.0));
                }
            }
            else checkPoints.Add(centerPoint);

            foreach (var pt in checkPoints)
            {
                Room roomAtPoint = activePhase != null ? doc.GetRoomAtPoint(pt, activePhase) : doc.GetRoomAtPoint(pt);
                // A room that is hit but is not in the target list is ignored, and the next point
                // is tried.
                if (roomAtPoint != null && rooms.Any(r => r.Id == roomAtPoint.Id))
                {
                    return roomAtPoint;
                }
            }

            return null;
        }
    }
}
