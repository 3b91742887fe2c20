using System.Threading;
