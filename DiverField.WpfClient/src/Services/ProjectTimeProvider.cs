/*
 * Reads the current project's time type from the application context and asks ProjectController
 * for the current project time or its UTC offset. The type is read and cast to ProjectTimeType on
 * every call, so a project change takes effect right away.
 */
using System;
using DiverOffice.BL;

namespace DiverField.WpfClient.Services
{
    public class ProjectTimeProvider
    {
        private readonly ApplicationContext _applicationContext;

        public ProjectTimeProvider(ApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }
        public DateTime? GetCurrentProjectTime()
        {
            return ProjectController.GetProjectTime((ProjectTimeType)_applicationContext.CurrentProject.ProjectTimeType);
        }

        public double GetUtcOffsetFromCurrentProjectTime()
        {
            var utcOffset =
                ProjectController.GetUtcOffsetFromProjectTime((ProjectTimeType) _applicationContext.CurrentProject
                    .ProjectTimeType);
            return utcOffset;
        }
    }
}
