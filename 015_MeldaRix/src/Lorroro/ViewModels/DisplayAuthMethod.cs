/*
 * Wraps an AuthenticationMethod as a display item and sets its label in the constructor: AD shows
 * as "AD-Integrated", MeldaRix as "MeldaRix", and any other value gets no DisplayText from this
 * constructor.
 */
namespace MeldaRix.Lorroro.ViewModels
{
    public class DisplayAuthMethod : DisplayItem
    {
        public DisplayAuthMethod(AuthenticationMethod method)
        {
            AuthMethod = method;

            switch (method)
            {
                case AuthenticationMethod.AD:
                    DisplayText = "AD-Integrated";
                    break;

                case AuthenticationMethod.MeldaRix:
                    DisplayText = "MeldaRix";
                    break;
            }
        }


        public AuthenticationMethod AuthMethod { get; private set; }
        
    }

}
