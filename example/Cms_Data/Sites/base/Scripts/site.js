window.exampleSite = { started: true };
