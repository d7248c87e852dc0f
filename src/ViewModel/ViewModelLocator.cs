/*
 * Registers MainViewModel with the default SimpleIoc container and sets the common service locator
 * to use that container; Main then resolves the view model through the locator.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace Traffic_Assistant
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            var serviceLocatorProvider = new ServiceLocatorProvider(() => SimpleIoc.Default);
            ServiceLocator.SetLocatorProvider(serviceLocatorProvider);
            SimpleIoc.Default.Register<ViewModel.MainViewModel>();
        }

        public ViewModel.MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ViewModel.MainViewModel>();
            }
        }
    }
}
