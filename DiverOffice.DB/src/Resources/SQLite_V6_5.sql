CREATE TABLE Application (application_id INT NOT NULL PRIMARY KEY, database_version NVARCHAR(10) NOT NULL, application_version NVARCHAR(50),
 allowToMigrateFromCeToSqlite BIT NOT NULL DEFAULT 1, last_project_id INT NULL, language_id INT NULL,
 length_unit_id INT NOT NULL, pressure_unit_id INT NOT NULL, temperature_unit_id INT NOT NULL, conductivity_unit_id INT NOT NULL,
 flowman_unit_id INT NOT NULL, altitude_unit_id INT NOT NULL, latitude_unit_id INT NOT NULL, gravity_unit_id INT NOT NULL,
 density_unit_id INT NOT NULL, tds_unit_id INT NOT NULL, volumePerTime_unit_id INT NOT NULL DEFAULT 0, velocity_unit_id INT NOT NULL DEFAULT 0,
 water_level_variation_unit_id INT NOT NULL DEFAULT 0, PressurePerTime_unit_id INT NOT NULL DEFAULT 0,
 show_three_dimension BIT NOT NULL DEFAULT 1, show_legend BIT NOT NULL DEFAULT 1,
 chart_title_id1 INT NOT NULL DEFAULT 0, chart_title_id2 INT NOT NULL DEFAULT 1, chart_title_id3 INT NOT NULL DEFAULT 2,
 baud_rate INT NOT NULL DEFAULT 19200, dxt_network_id INT NULL, dgs_WakeUpSession INT DEFAULT 30, dgs_CommunicationSession INT DEFAULT 60);
CREATE TABLE Language (language_id INT NOT NULL PRIMARY KEY, name NVARCHAR(50) NOT NULL, extension NVARCHAR(10) NOT NULL);
CREATE TABLE LengthUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE AltitudeUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE PressureUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE BarometricPressureUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE TemperatureUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE ConductivityUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE FlowmanUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE LatitudeUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE GravityUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE DensityUnits (unit_id INT NOT NULL PRIMARY KEY, resource_name NVARCHAR(100) NOT NULL, export_name NVARCHAR(20) NOT NULL, display_order INT NOT NULL DEFAULT 0);
CREATE TABLE ParameterTypes (parameter_type_id INT NOT NULL PRIMARY KEY, parameter_type_name NVARCHAR(50));
CREATE TABLE ParametersPlotSettings (plot_settings_id INT NOT NULL PRIMARY KEY, application_id INT NOT NULL DEFAULT 1, parameter_type_id INT NOT NULL,
 axis_id INT NOT NULL DEFAULT 0, chart_type_id INT NOT NULL DEFAULT 0, chart_min_max_unit INT NOT NULL, chart_max FLOAT NOT NULL, chart_min FLOAT NOT NULL,
 chart_series_color INT NOT NULL DEFAULT 0, chart_axis_autoscale BIT NOT NULL DEFAULT 1, chart_axis_inverted BIT NOT NULL DEFAULT 0);
CREATE TABLE VerticalReferenceDatum (vertical_reference_datum_id INT NOT NULL PRIMARY KEY, datum_name NVARCHAR(100) NOT NULL, short_datum_name NVARCHAR(20) NOT NULL);
CREATE TABLE LoggerTypes (logger_type_id INT NOT NULL PRIMARY KEY, logger_type_name NVARCHAR(50), number_of_parameters INT NOT NULL, diver_supported BIT NOT NULL DEFAULT 1);
CREATE TABLE DiverTypePartNo (divertypepartno_id INT NOT NULL PRIMARY KEY, type_id INT NOT NULL REFERENCES LoggerTypes(logger_type_id),
 part_no NVARCHAR(20), accuracy NUMERIC(10,4), maxdifference NUMERIC(10,4) NOT NULL);
CREATE TABLE DiverParameterRange (diverparameterrange_id INTEGER PRIMARY KEY,
 divertypepartno_id INT NOT NULL REFERENCES DiverTypePartNo(divertypepartno_id) ON DELETE CASCADE, parameter_type_id INT NOT NULL,
 range NUMERIC(10,4) NOT NULL, reference NUMERIC(10,4) NOT NULL, parameter_unit NVARCHAR(6) NOT NULL);
CREATE TABLE SamplingMethods (short_name NCHAR(4) NOT NULL PRIMARY KEY, display_name NVARCHAR(32) NOT NULL, base_sample_rate NVARCHAR(3) NOT NULL,
 clusters BLOB NOT NULL, description NVARCHAR(128));
CREATE TABLE DxtNetworks (network_id INT NOT NULL PRIMARY KEY, network_string_id NVARCHAR(50), network_name NVARCHAR(50));
CREATE TABLE DxtFilter (mac_address NVARCHAR(20) NOT NULL);
CREATE TABLE Loggers (logger_id INTEGER PRIMARY KEY AUTOINCREMENT, logger_type_id INT NOT NULL, serial_number NVARCHAR(16) NOT NULL);
CREATE TABLE Projects (project_id INTEGER PRIMARY KEY AUTOINCREMENT, project_name NVARCHAR(100) NOT NULL, project_folder NVARCHAR(250),
 file_name_format_id1 INT NOT NULL DEFAULT 0, file_name_format_id2 INT NOT NULL DEFAULT 0, file_name_format_id3 INT NOT NULL DEFAULT 0,
 export_on_download BIT NOT NULL DEFAULT 0, export_MON BIT NOT NULL DEFAULT 0, export_CSV BIT NOT NULL DEFAULT 0, export_NITG BIT NOT NULL DEFAULT 0,
 export_DAT BIT NOT NULL DEFAULT 0, export_XLSX INT NOT NULL DEFAULT 0, xlsx_columns NVARCHAR(250) NOT NULL DEFAULT '',
 vertical_reference_datum_id INT NOT NULL DEFAULT 5100, project_time_type INT NOT NULL DEFAULT 0, merge_time_series NVARCHAR(8),
 field_sample_rate NVARCHAR(13), diver_hub_uid NVARCHAR(256) NOT NULL DEFAULT '', diver_hub_username NVARCHAR(256) NOT NULL DEFAULT '',
 diver_hub_project_name NVARCHAR(256), diver_hub_password BLOB, diver_hub_ftp_username NVARCHAR(256), diver_hub_ftp_password NVARCHAR(256));
CREATE TABLE Locations (location_id INTEGER PRIMARY KEY AUTOINCREMENT, project_id INT NOT NULL REFERENCES Projects(project_id) ON DELETE CASCADE,
 location NVARCHAR(20) NOT NULL, is_baro BIT NOT NULL DEFAULT 0, baro_location_id INT NULL, length_unit_id INT NULL, pressure_unit_id INT NULL,
 top_of_casing NUMERIC(10,4) NULL, cable_length NUMERIC(10,4) NULL, calculated_cable_length NUMERIC(10,4) NULL,
 use_calculated_cable_length BIT NOT NULL DEFAULT 0, diver_manualmeasurement_difference NUMERIC(10,4) NULL,
 is_reference BIT NOT NULL DEFAULT 0, reference_location_id INT NULL, water_level_reference_control_limit INT NOT NULL DEFAULT 0,
 water_level_upper_control_limit FLOAT NULL, water_level_lower_control_limit FLOAT NULL, water_level_step_detection_threshold FLOAT NULL,
 barometric_step_detection_threshold FLOAT NULL, threshold_unit_id INT NULL, barometric_threshold_unit_id INT NULL,
 field_length_unit_id INT NULL, field_max_project_time_and_diver_time_difference NUMERIC(10,4) NULL, field_sample_rate NVARCHAR(13),
 field_sample_mode NVARCHAR(4), field_sequence_number INT NULL, field_action_diver NVARCHAR(50) DEFAULT 'None',
 field_action_diver_status NVARCHAR(100), field_action_diver_completed BIT NOT NULL DEFAULT 0,
 field_compare_diver_to_barometric_pressure BIT NOT NULL DEFAULT 0, field_instructions NVARCHAR(1000), field_notes NVARCHAR(4000) DEFAULT '');
CREATE TABLE LocationLoggerSettings (location_logger_settings_id INTEGER PRIMARY KEY AUTOINCREMENT,
 location_id INT NOT NULL REFERENCES Locations(location_id) ON DELETE CASCADE, logger_id INT NOT NULL REFERENCES Loggers(logger_id),
 start_time DATETIME NULL, sample_mode NVARCHAR(4), sample_rate NVARCHAR(5), altitude INT NOT NULL DEFAULT 0, altitude_unit NVARCHAR(6),
 pressure_range_value NUMERIC(10,4) NOT NULL DEFAULT 0, pressure_range_unit NVARCHAR(6) NOT NULL DEFAULT '',
 conductivity_range_value NUMERIC(10,4) NULL, conductivity_range_unit NVARCHAR(6) NULL, conductivity_type NVARCHAR(1), firmware_version NVARCHAR(6),
 date_time_last_update DATETIME NOT NULL, date_time_last_data_download DATETIME NOT NULL DEFAULT '1904-01-01 00:00:00',
 capacity INT NOT NULL DEFAULT 0, samples_taken INT NOT NULL DEFAULT 0, battery_left INT NOT NULL DEFAULT 0, status NVARCHAR(16) NOT NULL DEFAULT '');
CREATE TABLE ManualMeasurements (measurement_id INTEGER PRIMARY KEY AUTOINCREMENT,
 location_id INT NOT NULL REFERENCES Locations(location_id) ON DELETE CASCADE, measurement_value NUMERIC(11,4) NULL, date_time DATETIME,
 length_unit_id INT NULL, use_to_reference BIT NULL DEFAULT 0, approved BIT NULL DEFAULT 0, fieldWorkIsDone BIT NULL);
CREATE TABLE RealTimeTime (rt_time_id INTEGER PRIMARY KEY AUTOINCREMENT,
 manual_measurement_id INT NOT NULL UNIQUE REFERENCES ManualMeasurements(measurement_id) ON DELETE CASCADE,
 project_time DATETIME, project_time_settings INT, diver_utc FLOAT, diff_diver_project_time BIGINT, serialnumber NVARCHAR(5),
 is_processed BIT, processing_error NVARCHAR(256));
CREATE TABLE RealTimeDataPoint (rt_data_point_id INTEGER PRIMARY KEY AUTOINCREMENT,
 manual_measurement_id INT NOT NULL REFERENCES ManualMeasurements(measurement_id) ON DELETE CASCADE,
 parameter_type_id INT, parameter_unit NVARCHAR(5), parameter_value FLOAT, parameter_time DATETIME, serialnumber NVARCHAR(5));
CREATE TABLE DataSeries (data_series_id INTEGER PRIMARY KEY AUTOINCREMENT, logger_id INT NOT NULL REFERENCES Loggers(logger_id),
 location_id INT NOT NULL REFERENCES Locations(location_id) ON DELETE CASCADE, compensation_status_id INT NOT NULL DEFAULT 1,
 compensation_type INT NOT NULL DEFAULT 0, baro_location_id INT NULL, download_time DATETIME, start_time DATETIME, end_time DATETIME,
 time_first_sample_last_download DATETIME, sample_mode NVARCHAR(4), sample_rate NVARCHAR(13), sample_rate_value INT, sample_rate_unit NVARCHAR(1),
 serial_information NVARCHAR(16), instrument_number NVARCHAR(20), master_level NUMERIC(10,4), master_unit NVARCHAR(6), altitude INT,
 altitude_unit NVARCHAR(6), show_three_dimension BIT NOT NULL DEFAULT 1, show_legend BIT NOT NULL DEFAULT 1,
 chart_title_id1 INT NOT NULL DEFAULT 0, chart_title_id2 INT NOT NULL DEFAULT 1, chart_title_id3 INT NOT NULL DEFAULT 2,
 logger_data BLOB, data_length INT NOT NULL DEFAULT 0, fieldWorkIsDone BIT NULL);
CREATE TABLE Parameters (parameter_id INTEGER PRIMARY KEY AUTOINCREMENT,
 data_series_id INT NOT NULL REFERENCES DataSeries(data_series_id) ON DELETE CASCADE, parameter_type_id INT NOT NULL,
 parameter_name NVARCHAR(20), parameter_unit NVARCHAR(6) NOT NULL, reference NUMERIC(10,4) NOT NULL DEFAULT 0, range NUMERIC(10,4) NOT NULL DEFAULT 0,
 axis_id INT NOT NULL DEFAULT 0, chart_type_id INT NOT NULL DEFAULT 0, chart_axis_inverted BIT NOT NULL DEFAULT 0,
 chart_axis_autoscale BIT NOT NULL DEFAULT 1, chart_series_color INT NOT NULL DEFAULT 0, chart_max_value FLOAT NULL, chart_min_value FLOAT NULL);
CREATE TABLE DataPoints (ts_data_point_id INTEGER PRIMARY KEY,
 parameter_id INT NOT NULL REFERENCES Parameters(parameter_id) ON DELETE CASCADE,
 data_series_id INT NOT NULL REFERENCES DataSeries(data_series_id) ON DELETE CASCADE, parameter_value FLOAT, parameter_time DATETIME,
 is_deleted BIT, is_resampled BIT, is_qaqcd BIT, comments NVARCHAR(256), comments_for_approve NVARCHAR(256), correction_value FLOAT,
 serialnumber NVARCHAR(5));
CREATE INDEX IX_DataPoints_Series ON DataPoints (data_series_id, parameter_id, parameter_time);
CREATE INDEX IX_DataPoints_Parameter ON DataPoints (parameter_id);
CREATE TABLE DataFiles (data_files_id INTEGER PRIMARY KEY AUTOINCREMENT,
 data_series_id INT NOT NULL REFERENCES DataSeries(data_series_id) ON DELETE CASCADE, dat BLOB, dat_filename NVARCHAR(100));
CREATE TABLE BaroCompensationOption (baroCompensationOption_id INT NOT NULL PRIMARY KEY,
 location_id INT NOT NULL UNIQUE REFERENCES Locations(location_id) ON DELETE CASCADE, gravitytype INT, gravity_unit_id INT,
 gravity_value NUMERIC(18,5) NOT NULL, latitude_unit_id INT, latitude_value NUMERIC(18,4) NOT NULL, altitude_unit_id INT,
 altitude_value NUMERIC(18,4) NOT NULL, altitude_use_toc BIT NOT NULL DEFAULT 0, densitytype INT, density_value NUMERIC(18,4) NOT NULL DEFAULT 0,
 tds_unit_id INT NULL, tds_value NUMERIC(18,1) NULL, use_diver_hub_barocomp BIT NOT NULL DEFAULT 0);
CREATE TABLE DefaultBaroCompensationOption (baroCompensationOption_id INT NOT NULL PRIMARY KEY,
 project_id INT NOT NULL UNIQUE REFERENCES Projects(project_id) ON DELETE CASCADE, barolocation_id INT NULL, gravitytype INT, gravity_unit_id INT,
 gravity_value NUMERIC(18,5) NOT NULL, latitude_unit_id INT, latitude_value NUMERIC(18,4) NOT NULL, altitude_unit_id INT,
 altitude_value NUMERIC(18,4) NOT NULL, altitude_use_toc BIT NOT NULL DEFAULT 0, densitytype INT, density_value NUMERIC(18,4) NOT NULL DEFAULT 0,
 tds_unit_id INT NULL, tds_value NUMERIC(18,1) NULL, use_diver_hub_barocomp BIT NOT NULL DEFAULT 0);
CREATE TABLE QuickProgramSettings (QuickProgramSettings_id INTEGER PRIMARY KEY AUTOINCREMENT,
 project_id INT NOT NULL REFERENCES Projects(project_id) ON DELETE CASCADE, samplemethodrate INT, samplemethodrateunit INT,
 fastsamplemethodrate INT, fastsamplemethodrateunit INT, samplemethodvalue NVARCHAR(20), syncdivertime BIT, inputmpnametype INT,
 barometricpressure NUMERIC(18,5), barometricpressureunit INT, latestcsv NVARCHAR(250));
INSERT INTO Language (language_id, name, extension) VALUES (1, 'English', 'en');
INSERT INTO Language (language_id, name, extension) VALUES (2, 'Nederlands', 'nl');
INSERT INTO Language (language_id, name, extension) VALUES (3, 'Deutsch', 'de');
INSERT INTO Language (language_id, name, extension) VALUES (4, 'Français', 'fr');
INSERT INTO Language (language_id, name, extension) VALUES (5, 'Español', 'es');
INSERT INTO Language (language_id, name, extension) VALUES (6, '中文', 'zh-CHS');
INSERT INTO LengthUnits VALUES (1, 'appUnitsLengthMeter', 'm', 1);
INSERT INTO LengthUnits VALUES (2, 'appUnitsLengthCentimeter', 'cm', 2);
INSERT INTO LengthUnits VALUES (3, 'appUnitsLengthMillimeter', 'mm', 3);
INSERT INTO LengthUnits VALUES (4, 'appUnitsLengthFeet', 'ft', 4);
INSERT INTO LengthUnits VALUES (5, 'appUnitsLengthInch', 'in', 5);
INSERT INTO AltitudeUnits SELECT * FROM LengthUnits;
INSERT INTO PressureUnits VALUES (1, 'appUnitsPressureCentimeterH2O', 'cm', 1);
INSERT INTO PressureUnits VALUES (2, 'appUnitsPressureMillimeterH2O', 'mm', 2);
INSERT INTO PressureUnits VALUES (3, 'appUnitsPressureMeterH2O', 'm', 3);
INSERT INTO PressureUnits VALUES (4, 'appUnitsPressureFeetH2O', 'ft', 4);
INSERT INTO PressureUnits VALUES (5, 'appUnitsPressureInchH2O', 'in', 5);
INSERT INTO BarometricPressureUnits VALUES (1, 'appUnitsPressureCentimeterH2O', 'cmH2O', 1);
INSERT INTO BarometricPressureUnits VALUES (2, 'appUnitsPressureMbar', 'mbar', 2);
INSERT INTO BarometricPressureUnits VALUES (3, 'appUnitsPressureHPa', 'hPa', 3);
INSERT INTO BarometricPressureUnits VALUES (4, 'appUnitsPressureKPa', 'kpa', 4);
INSERT INTO BarometricPressureUnits VALUES (5, 'appUnitsPressurePsi', 'psi', 5);
INSERT INTO BarometricPressureUnits VALUES (6, 'appUnitsPressureInchHg', 'inHg', 6);
INSERT INTO BarometricPressureUnits VALUES (7, 'appUnitsPressureMmHg', 'mmHg', 7);
INSERT INTO TemperatureUnits VALUES (1, 'appUnitsTemperatureCelcius', '°C', 1);
INSERT INTO TemperatureUnits VALUES (2, 'appUnitsTemperatureFahrenheit', '°F', 2);
INSERT INTO TemperatureUnits VALUES (3, 'appUnitsTemperatureKelvin', '°K', 3);
INSERT INTO ConductivityUnits VALUES (1, 'appUnitsConductivityMilliSiemensPerCentimeter', 'mS/cm', 1);
INSERT INTO ConductivityUnits VALUES (2, 'appUnitsConductivityMicroSiemensPerCentimeter', 'µS/cm', 2);
INSERT INTO ConductivityUnits VALUES (3, 'appUnitsConductivitySiemensPerMeter', 'S/m', 3);
INSERT INTO FlowmanUnits VALUES (1, 'appUnitsFlowmanMeter3PerDay', 'm^3/d', 1);
INSERT INTO LatitudeUnits VALUES (1, 'appUnitLatitudeDegree', 'deg', 1);
INSERT INTO GravityUnits VALUES (1, 'appUnitGravityMeterPerSquareSecond', 'm/s2', 1);
INSERT INTO GravityUnits VALUES (2, 'appUnitGravityFeetPerSquareSecond', 'ft/s2', 2);
INSERT INTO DensityUnits VALUES (1, 'appUnitDensityKilogramPerCubicMeter', 'kg/m3', 1);
INSERT INTO DensityUnits VALUES (2, 'appUnitDensityMilligramPerLiter', 'mg/L', 2);
INSERT INTO Application (application_id, database_version, application_version, allowToMigrateFromCeToSqlite, last_project_id, language_id,
 length_unit_id, pressure_unit_id, temperature_unit_id, conductivity_unit_id, flowman_unit_id, altitude_unit_id, latitude_unit_id,
 gravity_unit_id, density_unit_id, tds_unit_id) VALUES (1, '6.5', '', 1, NULL, NULL, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2);
INSERT INTO ParameterTypes VALUES (0, 'Unknown');
INSERT INTO ParameterTypes VALUES (1, 'DiverPressure');
INSERT INTO ParameterTypes VALUES (2, 'Temperature');
INSERT INTO ParameterTypes VALUES (3, 'Conductivity');
INSERT INTO ParameterTypes VALUES (4, 'Flowman');
INSERT INTO ParameterTypes VALUES (5, 'CompensatedPressure');
INSERT INTO ParameterTypes VALUES (6, 'Length');
INSERT INTO ParameterTypes VALUES (7, 'Altitude');
INSERT INTO ParameterTypes VALUES (8, 'Rain');
INSERT INTO ParameterTypes VALUES (9, 'Intergrator');
INSERT INTO ParameterTypes VALUES (10, 'Permittivity');
INSERT INTO ParameterTypes VALUES (11, 'Moisture');
INSERT INTO ParameterTypes VALUES (12, 'Velocity');
INSERT INTO ParameterTypes VALUES (13, 'BaroPressure');
INSERT INTO ParameterTypes VALUES (14, 'AirTemperature');
INSERT INTO ParameterTypes VALUES (31, 'EChannel1');
INSERT INTO ParameterTypes VALUES (32, 'EChannel2');
INSERT INTO ParameterTypes VALUES (33, 'EChannel3');
INSERT INTO ParametersPlotSettings VALUES (1, 1, 1, 0, 0, 1, 1000, 0, 0, 1, 0);
INSERT INTO ParametersPlotSettings VALUES (2, 1, 2, 1, 0, 1, 30, 0, 0, 1, 0);
INSERT INTO ParametersPlotSettings VALUES (3, 1, 3, 1, 0, 1, 100, 0, 0, 1, 0);
INSERT INTO ParametersPlotSettings VALUES (4, 1, 4, 1, 0, 1, 100, 0, 0, 1, 0);
INSERT INTO ParametersPlotSettings VALUES (5, 1, 5, 0, 0, 1, 1000, 0, 0, 1, 0);
INSERT INTO ParametersPlotSettings VALUES (6, 1, 6, 0, 0, 1, 10, 0, 0, 1, 0);
INSERT INTO ParametersPlotSettings VALUES (7, 1, 7, 0, 0, 1, 10, 0, 0, 1, 0);
INSERT INTO VerticalReferenceDatum VALUES (5100, 'Mean Sea Level', 'MSL');
INSERT INTO VerticalReferenceDatum VALUES (5109, 'Normaal Amsterdams Peil', 'NAP');
INSERT INTO VerticalReferenceDatum VALUES (5703, 'North American Vertical Datum 1988', 'NAVD88');
INSERT INTO LoggerTypes VALUES (5, 'Diver type 5', 1, 1);
INSERT INTO LoggerTypes VALUES (6, 'Diver type 6', 1, 1);
INSERT INTO LoggerTypes VALUES (7, 'Diver type 7', 1, 1);
INSERT INTO LoggerTypes VALUES (9, 'Diver type 9', 3, 1);
INSERT INTO LoggerTypes VALUES (10, 'Diver type 10', 2, 1);
INSERT INTO LoggerTypes VALUES (12, 'Diver type 12', 3, 1);
INSERT INTO LoggerTypes VALUES (13, 'Diver type 13', 2, 1);
INSERT INTO LoggerTypes VALUES (14, 'Diver type 14', 2, 1);
INSERT INTO LoggerTypes VALUES (15, 'Diver type 15', 2, 1);
INSERT INTO LoggerTypes VALUES (16, 'Diver type 16', 2, 1);
INSERT INTO LoggerTypes VALUES (17, 'Diver type 17', 3, 1);
INSERT INTO LoggerTypes VALUES (18, 'Diver type 18', 2, 1);
INSERT INTO LoggerTypes VALUES (19, 'Diver type 19', 2, 1);
INSERT INTO LoggerTypes VALUES (20, 'Diver type 20', 2, 1);
INSERT INTO LoggerTypes VALUES (21, 'Diver type 21', 2, 0);
INSERT INTO LoggerTypes VALUES (22, 'Diver type 22', 2, 1);
INSERT INTO LoggerTypes VALUES (23, 'Diver type 23', 2, 1);
INSERT INTO LoggerTypes VALUES (24, 'Diver type 24', 3, 1);
INSERT INTO DiverTypePartNo (divertypepartno_id, type_id, part_no, accuracy, maxdifference)
 SELECT logger_type_id * 10 + 1, logger_type_id, 'T' || logger_type_id || '-10', 0.5, 5 FROM LoggerTypes;
INSERT INTO DiverTypePartNo (divertypepartno_id, type_id, part_no, accuracy, maxdifference)
 SELECT logger_type_id * 10 + 2, logger_type_id, 'T' || logger_type_id || '-50', 2.5, 25 FROM LoggerTypes;
INSERT INTO DiverParameterRange (divertypepartno_id, parameter_type_id, range, reference, parameter_unit)
 SELECT divertypepartno_id, 1, 1000, 1000, 'cmH2O' FROM DiverTypePartNo WHERE part_no LIKE '%-10';
INSERT INTO DiverParameterRange (divertypepartno_id, parameter_type_id, range, reference, parameter_unit)
 SELECT divertypepartno_id, 1, 5000, 1000, 'cmH2O' FROM DiverTypePartNo WHERE part_no LIKE '%-50';
INSERT INTO DiverParameterRange (divertypepartno_id, parameter_type_id, range, reference, parameter_unit)
 SELECT d.divertypepartno_id, 3, 120, 0, 'mS/cm' FROM DiverTypePartNo d, LoggerTypes l WHERE d.type_id = l.logger_type_id AND l.number_of_parameters = 3;
INSERT INTO SamplingMethods VALUES ('T   ', 'appSamplingMethodFixed', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('TR  ', 'appSamplingMethodFixedRing', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('TXYY', 'appSamplingMethodAveraging', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('L000', 'appSamplingMethodEventBased', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('LA  ', 'appSamplingMethodSetupA', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('LB  ', 'appSamplingMethodSetupB', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('LC  ', 'appSamplingMethodSetupC', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('LE  ', 'appSamplingMethodSetupE', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('LF  ', 'appSamplingMethodSetupF', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('LG  ', 'appSamplingMethodSetupG', '01S', zeroblob(32), '');
INSERT INTO SamplingMethods VALUES ('LH  ', 'appSamplingMethodSetupH', '01S', zeroblob(32), '');
