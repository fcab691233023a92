/*
 * Checks the conversion of unit-tagged values between Revit's internal units and named display
 * units, and the local file path used for a model. Each test builds its own parameters or
 * documents, and the cloud test deletes the folder the call creates.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using CalHydraConnect.DimensioningService.CloudWorksharing;
using CalHydraConnect.DimensioningService.ParameterTransferServices;
using Xunit;

namespace CalHydraConnect.Tests.Dimensioning
{
    public class UnitsAndPathsTests
    {
        [Fact]
        public void UnitsAreConvertedBothWays()
        {
            var service = new UnitsConversionService();
            // Revit stores pressure internally in kg/(ft·s²), so 300 Pa (3 hPa) is stored as 300 ×
            // 0.3048.
            var pressure = new Parameter(new InternalDefinition("Druck"), StorageType.Double, 300 * 0.3048, UnitTypeId.Pascals);
            var slope = new Parameter(new InternalDefinition("Gefälle"), StorageType.Double, 0.02, UnitTypeId.Percentage);

            // The call returns a nullable double, which is null for units it does not know, as
            // with "kW" below.
            Assert.Equal(300 * 0.3048, service.TryConvertToRevitBaseUnit("hPa", 3).Value, 9);
            Assert.Equal(UnitUtils.ConvertToInternalUnits(0.035, UnitTypeId.WattsPerMeterKelvin), service.TryConvertToRevitBaseUnit("W/(m*K)", 0.035));
            Assert.Null(service.TryConvertToRevitBaseUnit("kW", 1));
            Assert.Equal(3, (double)service.TryConvertToDendritUnit("hPa", pressure), 9);
            // A unit that does not fit the parameter's unit type gives null instead of converting.
            Assert.Null(service.TryConvertToDendritUnit("m/s", pressure));
            // A percentage parameter offers both "cm/m" and "%"; the internal value 0.02 reads as
            // 2 %.
            Assert.Equal(new[] { "cm/m", "%" }, service.GetMatchingDendritUnitsForRevitParameter(slope));
            Assert.Equal(2, (double)service.TryConvertToDendritUnit("%", slope), 9);
        }

        [Fact]
        public void CloudModelsGetALocalFolderPerCentralModel()
        {
            var local = new Document(@"C:\Projekte\Haus\Haus.rvt");
            // A model stored on disk keeps its own path.
            Assert.Equal(@"C:\Projekte\Haus\Haus.rvt", AccPathProvider.GetLocalRevitFullFileName(local));

            var guid = Guid.NewGuid();
            // A cloud model gets a folder named after its central model GUID under the user's
            // documents folder, and keeps the file name of its cloud path.
            var cloud = new Document("autodesk.docs://Projekt/Haus.rvt") { IsModelInCloud = true, WorksharingCentralGUID = guid };
            var expectedFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CalhydraConnect", guid.ToString());
            Assert.Equal(Path.Combine(expectedFolder, "Haus.rvt"), AccPathProvider.GetLocalRevitFullFileName(cloud));
            // The call creates the folder as a side effect, so the test removes it afterwards.
            Assert.True(Directory.Exists(expectedFolder));
            Directory.Delete(expectedFolder);
        }
    }
}
