/*
 * Builds one ApplicationSettings object from the database. The first Application row supplies the
 * chosen unit ids, language and chart options. Each unit id is then resolved to its unit row, so
 * the settings carry export names alongside the ids. All ParameterType and ParametersPlotSetting
 * rows are attached as full lists, each lookup awaited in turn on the repository's
 * ConnectionAsync.
 */
using DiverField.Core.Domain;
using System.Threading.Tasks;

namespace DiverField.Core.Repositories
{
    public class ApplicationRepository : Repository<Application, int>, IApplicationRepository
    {
        public async Task<ApplicationSettings> GetApplicationSettings()
        {
            // Only the first Application row is read, so the method expects that table to hold at
            // least one row and ignores any others.
            var application = await ConnectionAsync
                .Table<Application>()
                .FirstAsync();
            var pressureUnit = await ConnectionAsync.GetAsync<PressureUnit>(application.PressureUnitId);
            var temperatureUnit = await ConnectionAsync.GetAsync<TemperatureUnit>(application.TemperatureUnitId);
            // Conductivity unit and language ids are nullable and fall back to id 1. The same
            // fallback is stored in ConductivityUnitId below, so the id and the export name refer
            // to the same unit.
            var conductivityUnit = await ConnectionAsync.GetAsync<ConductivityUnit>(application.ConductivityUnitId.GetValueOrDefault(1));
            var lengthUnit = await ConnectionAsync.GetAsync<LengthUnit>(application.LengthUnitId);
            var paramTypes = await ConnectionAsync.Table<ParameterType>().ToListAsync();
            var language = await ConnectionAsync.GetAsync<Language>(application.LanguageId.GetValueOrDefault(1));
            var parametersPlotSettings = await ConnectionAsync.Table<ParametersPlotSetting>().ToListAsync();
            var settings = new ApplicationSettings
            {
                DatabaseVersion = application.DatabaseVersion,
                PressureUnitId = application.PressureUnitId,
                TemperatureUnitId = application.TemperatureUnitId,
                ConductivityUnitId = application.ConductivityUnitId.GetValueOrDefault(1),
                LengthUnitId = application.LengthUnitId,
                Language = language.Extension,
                ChartTitleId1 = application.ChartTitleId1,
                ChartTitleId2 = application.ChartTitleId2,
                ChartTitleId3 = application.ChartTitleId3,
                ShowThreeDimension = application.ShowThreeDimension,
                ShowLegend = application.ShowLegend,
                PressureUnitExportName = pressureUnit.ExportName,
                TemperatureUnitExportName = temperatureUnit.ExportName,
                ConductivityUnitExportName = conductivityUnit.ExportName,
                LengthUnitExportName = lengthUnit.ExportName,
                ParameterTypes = paramTypes,
                ParametersPlotSettings = parametersPlotSettings,
                BaudRate = application.BaudRate,
            };
            return settings;
        }
    }
}
