/*
 * Lists handler types whose class names become the topic names the worker polls.
 */
using System;
using System.Collections.Generic;

namespace SELBEVAN.Workflow.TaskWorker.Interfaces
{
    public interface IExternalTaskCollection
    {
        void Register<TExternalTask>()
          where TExternalTask : IExternalTaskHandler;

        List<Type> Types { get; }
    }
}
