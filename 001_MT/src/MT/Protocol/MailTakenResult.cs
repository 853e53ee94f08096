/*
 * Mail claim outcome with fixed numbers, where None is 0 and comes before Ok at 1.
 */
namespace MT.Protocol {
    public enum MailTakenResult {
        None = 0,
        Ok = 1,
        NotExist = 2,          
        Expired = 3,          
    }
}
